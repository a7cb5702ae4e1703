/*
 * Settings the Studio hands to the Recorder at start. The defaults are Recorder mode, the Web
 * picker, the current UI culture, no script variables, and both flags off.
 */
using BR.Recorder;

using System.Collections.Generic;
using System.Globalization;

namespace EVVIVIO.Recorder.Options
{
    /// <summary>What the Studio starts the Recorder with, passed as <c>--options</c>.</summary>
    public sealed class RecorderApplicationOptions : IRecorderApplicationOptions
    {
        public AppRunMode StartupAppMode { get; set; } = AppRunMode.Recorder;

        public RecorderOrPickerMode StartupRecorderPickerMode { get; set; } = RecorderOrPickerMode.Web;

        public bool RootElementOnly { get; set; }

        public CultureInfo UiCultureOverride { get; set; } = CultureInfo.CurrentUICulture;

        public IReadOnlyList<string> ScriptVariableNames { get; set; } = [];

        public bool ReverseXPathNodes { get; set; }
    }
}
