/*
 * Turns recorded user actions into workflow steps, handling only actions made in web mode. A web
 * click or typing action becomes a ClickElement or SendKeysInElement step that finds its element
 * by the recorded XPath, with a Timeout expression of 10. Any other action yields false and a null
 * step.
 */
using System.Diagnostics.CodeAnalysis;
using Activities.Web;
using BR.Recorder;
using BR.Logic;
using EVVIVIO.Recorder.Actions;
using Web.Core;

namespace Studio.RecorderIntegration;

internal class GlobalRecorderActionToStepConverter : IRecorderActionToStepConverter
{
    public bool TryConvert([NotNullWhen(true)] RecorderAction? action, [NotNullWhen(true)] out AbstractStep? step)
    {
        // A null action gives a null mode, so it falls through to the false result.
        switch (action?.RecorderMode)
        {
            case RecorderOrPickerMode.Web:
                return TryConvertActionToWebStep(action, out step);
        }

        step = null;
        return false;
    }

    private static bool TryConvertActionToWebStep(RecorderAction action, [NotNullWhen(true)] out AbstractStep? step)
    {
        switch (action)
        {
            case ClickElementRecorderAction clickAction:
                step = StepFactory.Create(typeof(ClickElement));
                step.SetPropertyValue("SearchBy", ElementSearchBy.XPath);
                step.SetPropertyXPathSettings("SearchString", clickAction.XPathSettings);
                step.SetPropertyExpression("Timeout", "10");
                return true;
            case TypeIntoElementRecorderAction typeAction:
                step = StepFactory.Create(typeof(SendKeysInElement));
                step.SetPropertyValue("SearchBy", ElementSearchBy.XPath);
                step.SetPropertyXPathSettings("SearchString", typeAction.XPathSettings);
                step.SetPropertyExpression("Timeout", "10");
                // Backslashes are escaped before quotes so the backslash added before a quote is
                // not doubled: a"b becomes "a\"b". Null text yields an empty quoted string.
                step.SetPropertyExpression(nameof(SendKeysInElement.Keys), "\"" + typeAction.Text?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                return true;
            default:
                step = null;
                return false;
        }
    }
}
