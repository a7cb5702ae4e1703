/*
 * Supplies the stream over which RPC traffic is carried.
 */
using System.IO;

namespace EVVIVIO.Recorder.Rpc
{
    public interface IRpcStreamFactory
    {
        Stream GetRpcStream();
    }
}
