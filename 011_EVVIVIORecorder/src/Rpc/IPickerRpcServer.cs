/*
 * Disposable RPC endpoint that sends picked-element messages, with optional cancellation of each
 * send.
 */
using EVVIVIO.Recorder.Rpc.Messages;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Rpc
{
    public interface IPickerRpcServer : IDisposable
    {
        Task SendPickerElementAsync(PickerElementMessage message, CancellationToken cancellationToken = default);
    }
}
