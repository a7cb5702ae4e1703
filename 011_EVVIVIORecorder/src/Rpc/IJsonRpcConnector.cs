/*
 * Attaches JSON-RPC to a stream, either with an optional target object or returning a disposable
 * T.
 */
using System;
using System.IO;

namespace EVVIVIO.Recorder.Rpc
{
    public interface IJsonRpcConnector
    {
        IJsonRpcClient Attach(Stream stream, object? target = null);

        T Attach<T>(Stream stream) where T : class, IDisposable;
    }
}
