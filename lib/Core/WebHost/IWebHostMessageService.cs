using Evvivio.Common.JsonServices;

namespace EvvivioRpa.Helpers.Pipes.Services
{
    /// <summary>
    /// The robot's link to the suite's browser extension: requests from the CoreBrowser go out
    /// through it and the extension's replies come back. The CoreBrowser types resolve it from
    /// Splat, so it must be registered before any of them is used.
    /// </summary>
    public interface IWebHostMessageService
    {
        /// <summary>
        /// The address of the page that a launched browser opens first, as
        /// <c>{DefaultSpinner}#{base64 payload}</c>; the payload tells the extension where to connect.
        /// </summary>
        string DefaultSpinner { get; }

        /// <summary>The id the launch payload carries so that the extension finds this service.</summary>
        string GetInstanceId();

        /// <summary>Sends a request (a JSON object) and gives the extension's reply, parsed.</summary>
        Task<JsonObject> SendMessageAndWaitAsync(string message, CancellationToken cancellationToken);

        /// <summary>Sends a request (a JSON object) and gives the extension's reply as JSON text.</summary>
        Task<string> SendMessageAndWaitSourceAsync(string message, CancellationToken cancellationToken);

        /// <summary>Forgets the browser connections that have closed, before a new session of requests.</summary>
        void ManualReset();
    }
}
