/*
 * Base for browser activities that use a GPT engine. It adds a required engine and a required
 * timeout in seconds, defaulting to 60, which subclasses read in milliseconds.
 */
using Activities.SmartWeb.Properties;
using Activities.Web;
using BR.Core.Attributes;
using EVVIVIO.GPT.Engine;

namespace Activities.SmartWeb.Activities;

public abstract class ABrowserWithGPTEngineActivity : ABrowserActivity
{
    [IsRequired(true)]
    [LocalizableScreenName("ABrowserWithGPTEngineActivity_GPTEngine_ScreenName",
        typeof(Resources))]
    [LocalizableDescription("ABrowserWithGPTEngineActivity_GPTEngine_Description",
        typeof(Resources))]
    public PIXGPTEngine? GPTEngine { get; set; }

    [IsRequired(true)]
    [LocalizableScreenName("ABrowserWithGPTEngineActivity_TimeoutSeconds_ScreenName",
        typeof(Resources))]
    [LocalizableDescription("ABrowserWithGPTEngineActivity_TimeoutSeconds_Description",
        typeof(Resources))]
    public int TimeoutSeconds { get; set; } = 60;

    /// <summary>
    /// Converts seconds to milliseconds, so the default of 60 gives 60000.
    /// </summary>
    internal int TimeoutMilliseconds => TimeoutSeconds * 1000;
}
