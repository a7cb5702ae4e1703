using EVVIVIO.GPT.Engine;
using GPT.Core;

namespace Studio.GPT;

/// <summary>
/// Hands the configured GPT engine to the Studio's tools and to the smart web steps. The service
/// address is the setting <see cref="ServiceUrlVariable"/> (an environment variable); while it is
/// not set, no engine is configured and <see cref="Engine"/> is null.
/// </summary>
public sealed class GptEngineConfigurator : IGptEngineProvider
{
    public const string ServiceUrlVariable = "EVVIVIO_GPT_URL";

    private PIXGPTEngine? _engine;

    private GptEngineConfigurator()
    {
    }

    public static GptEngineConfigurator Instance { get; } = new();

    /// <summary>An engine for the current address, made again when the address changes.</summary>
    public ISmartEngine Engine
    {
        get
        {
            var url = Environment.GetEnvironmentVariable(ServiceUrlVariable);
            if (string.IsNullOrWhiteSpace(url))
            {
                return null!;
            }

            if (_engine?.Url != url)
            {
                _engine = new PIXGPTEngine(url);
            }

            return _engine;
        }
    }
}
