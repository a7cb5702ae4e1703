/*
 * Read-only startup settings: which app mode and recorder or picker mode to open, flags for
 * root-only elements and reversed XPath nodes, a UI culture override and script variable names.
 */
using BR.Recorder;

using System.Collections.Generic;

namespace EVVIVIO.Recorder.Options
{
    public interface IRecorderApplicationOptions
    {
        AppRunMode StartupAppMode { get; }

        RecorderOrPickerMode StartupRecorderPickerMode { get; }

        bool RootElementOnly { get; }

        System.Globalization.CultureInfo UiCultureOverride { get; }

        IReadOnlyList<string> ScriptVariableNames { get; }

        bool ReverseXPathNodes { get; }        
    }
}
