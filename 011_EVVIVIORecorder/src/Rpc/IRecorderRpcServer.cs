/*
 * Disposable RPC endpoint that sends recorder action messages asynchronously, with each send
 * optionally cancellable.
 */
using EVVIVIO.Recorder.Rpc.Messages;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Rpc
{
    public interface IRecorderRpcServer : IDisposable
    {
        Task SendRecorderActionsAsync(RecorderActionsMessage message, CancellationToken cancellationToken = default);
    }
}
