/*
 * Wires StreamJsonRpc onto a stream. CreateHandler sets up the framing and the Newtonsoft.Json
 * formatter. One Attach exposes a local object and returns a client for completion and disposal;
 * the other returns a typed proxy of a remote interface.
 */
using EVVIVIO.Recorder.Actions;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using StreamJsonRpc;

using System;
using System.IO;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Rpc
{
    /// <summary>
    /// JSON-RPC between the Recorder and the Studio over one stream (the Recorder's standard input
    /// and output). Recorded actions travel with their kind, which only the known kinds may name.
    /// </summary>
    public sealed class JsonRpcConnector : IJsonRpcConnector
    {
        public IJsonRpcClient Attach(Stream stream, object? target = null)
        {
            var rpc = new JsonRpc(CreateHandler(stream));
            if (target != null)
            {
                // Local targets must be added before StartListening, because StreamJsonRpc refuses
                // them afterwards by default.
                rpc.AddLocalRpcTarget(target);
            }

            rpc.StartListening();
            return new JsonRpcClient(rpc);
        }

        public T Attach<T>(Stream stream) where T : class, IDisposable
        {
            var rpc = new JsonRpc(CreateHandler(stream));
            var proxy = rpc.Attach<T>();
            rpc.StartListening();
            return proxy;
        }

        private static IJsonRpcMessageHandler CreateHandler(Stream stream)
        {
            var formatter = new JsonMessageFormatter();
            // Auto writes a type name only where a value's actual type differs from its declared
            // type. RecorderActionBinder decides which names are written and which are accepted.
            formatter.JsonSerializer.TypeNameHandling = TypeNameHandling.Auto;
            formatter.JsonSerializer.SerializationBinder = new RecorderActionBinder();
            // Each message is framed by a Content-Length header, as in the Language Server
            // Protocol.
            return new HeaderDelimitedMessageHandler(stream, formatter);
        }

        private sealed class JsonRpcClient(JsonRpc rpc) : IJsonRpcClient
        {
            public Task Completion => rpc.Completion;

            public void Dispose() => rpc.Dispose();
        }

        /// <summary>Names only the recorder actions' kinds; any other type name is refused.</summary>
        private sealed class RecorderActionBinder : ISerializationBinder
        {
            private static readonly Type[] KnownTypes = [typeof(ClickElementRecorderAction), typeof(TypeIntoElementRecorderAction)];

            public Type BindToType(string? assemblyName, string typeName)
            {
                // Matches on the short type name alone, since BindToName writes no assembly name.
                // Any name outside the two known types throws.
                return Array.Find(KnownTypes, t => t.Name == typeName)
                       ?? throw new JsonSerializationException($"The type {typeName} is not a recorder action.");
            }

            public void BindToName(Type serializedType, out string? assemblyName, out string? typeName)
            {
                assemblyName = null;
                typeName = serializedType.Name;
            }
        }
    }
}
