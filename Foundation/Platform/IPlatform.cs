namespace MivoRia.Hawk.Agent.Foundation.Platform
{
  public enum PlatformType
  {
    Windows,
    Posix
  }

  public interface IOperatingSystem
  {
    PlatformType TypeId { get; }
  }

  /// <summary>
  /// Describes the machine the program runs on.
  /// </summary>
  public interface IPlatform
  {
    IOperatingSystem OperatingSystem { get; }
  }
}
