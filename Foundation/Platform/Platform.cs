using System.Runtime.InteropServices;

namespace MivoRia.Hawk.Agent.Foundation.Platform
{
  /// <summary>
  /// The platform read from the running operating system.
  /// </summary>
  public class Platform : IPlatform, IOperatingSystem
  {
    public IOperatingSystem OperatingSystem => this;

    public PlatformType TypeId { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? PlatformType.Windows : PlatformType.Posix;
  }
}
