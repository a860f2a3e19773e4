/*
 * Opens a message channel by name, pairing a receiver with a way to post.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  /// <summary>
  /// https://en.wikipedia.org/wiki/Message_passing
  /// </summary>
  public interface IMessagingProvider
  {
    IMessageChannel OpenChannel(string channelName);
  }
}
