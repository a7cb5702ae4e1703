// Stand-in of the GPT service (the vendor's service can't be had here), for local runs and tests.
// The Desktop controller: windows and controls picked by MiniLM similarity to the instruction.
using EVVIVIO.GPT.Engine.Core.Models.Desktop;

namespace GptService
{
    internal record WindowRequest(string? UserInstruction, List<UiDescription>? Windows);

    internal record ControlRequest(string? UserInstruction, List<UiDescription>? Controls);

    internal record ControlInWindowRequest(UiDescription? Window, UiDescription? Control);

    internal static class DesktopHandlers
    {
        /// <summary>Below this similarity nothing counts as found.</summary>
        private const double Threshold = 0.3;

        public static IResult IdentifyWindow(WindowRequest request)
            => Results.Json(Identify(request.UserInstruction, request.Windows ?? []));

        public static IResult IdentifyControl(ControlRequest request)
            => Results.Json(Identify(request.UserInstruction, request.Controls ?? []));

        /// <summary>The TreePath of the window's descendant closest to the control, or JSON null.</summary>
        public static IResult IdentifyControlInWindow(ControlInWindowRequest request)
        {
            var all = Descendants(request.Window).ToList();
            var control = request.Control ?? new UiDescription();
            var same = all.FirstOrDefault(c => !string.IsNullOrEmpty(control.AutomationId) && c.AutomationId == control.AutomationId);
            var index = Identify(Describe(control), all);
            var path = same?.TreePath ?? (index < 0 ? null : all[index].TreePath);
            // Results.Json(null) writes no body at all; the client needs the literal null.
            return path == null ? Results.Content("null", "application/json") : Results.Json(path);
        }

        /// <summary>The index of the item closest to the instruction, -1 below the threshold.</summary>
        private static int Identify(string? instruction, List<UiDescription> items)
        {
            var (best, score) = Embedder.Best(instruction, items.Select(Describe).ToList());
            return score < Threshold ? -1 : best;
        }

        private static string Describe(UiDescription item)
            => string.Join(" ", new[] { item.Name, item.Text, item.ControlType }.Where(t => !string.IsNullOrWhiteSpace(t)).Distinct());

        private static IEnumerable<UiDescription> Descendants(UiDescription? item)
            => (item?.Children ?? []).SelectMany(c => Descendants(c).Prepend(c));
    }
}
