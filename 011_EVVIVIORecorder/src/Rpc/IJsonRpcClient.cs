/*
 * Disposable JSON-RPC client that exposes a Completion task to await.
 */
using System;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Rpc
{
    public interface IJsonRpcClient : IDisposable
    {
        Task Completion { get; }
    }
}
