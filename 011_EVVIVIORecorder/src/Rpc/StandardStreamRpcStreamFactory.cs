using Nerdbank.Streams;

using System;
using System.IO;

namespace EVVIVIO.Recorder.Rpc
{
    /// <summary>
    /// The Recorder's standard input and output as one stream: the Studio starts the Recorder with
    /// both redirected and talks JSON-RPC over them. Nothing else may write to standard output.
    /// </summary>
    public sealed class StandardStreamRpcStreamFactory : IRpcStreamFactory
    {
        private readonly Lazy<Stream> _stream = new(() =>
            FullDuplexStream.Splice(Console.OpenStandardInput(), Console.OpenStandardOutput()));

        public Stream GetRpcStream() => _stream.Value;
    }
}
