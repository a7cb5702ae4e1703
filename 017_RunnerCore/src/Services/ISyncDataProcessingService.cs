/*
 * Declares running message handlers of type T, plus a stop call.
 */
using Runner.Core.Models.Messages;

namespace Runner.Core.Services
{
  public interface ISyncDataProcessingService<T>
  {
    void Execute(MessageHandler<T> message);

    void Stop();
  }
}
