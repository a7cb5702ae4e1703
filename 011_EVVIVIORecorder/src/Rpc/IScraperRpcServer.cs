/*
 * Disposable RPC endpoint that sends scraper messages through a method named
 * SendPickerElementAsync.
 */
using BR.Engine.Recorder;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Rpc
{
    public interface IScraperRpcServer : IDisposable
    {
        Task SendPickerElementAsync(ScraperMessage message, CancellationToken cancellationToken = default);
    }
}
