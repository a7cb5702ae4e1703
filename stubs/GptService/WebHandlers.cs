// Stand-in of the GPT service (the vendor's service can't be had here), for local runs and tests.
// The Web controller: element descriptions, finding input and clickable elements by MiniLM
// similarity, and table data from repeated groups of elements.
using System.Text.RegularExpressions;
using EVVIVIO.GPT.Engine.Core;

namespace GptService
{
    internal record DescribeRequest(HtmlElement? TargetElement, HtmlElement[]? Elements);

    internal record FindRequest(HtmlElement[]? Elements, string? TargetElementDescription);

    internal record TableDataRequest(List<HtmlElement>? Elements, Dictionary<string, string?>? ColumnsDefinition, int MinExpectedItems);

    internal static class WebHandlers
    {
        private static readonly string[] ClickableInputs = ["submit", "button", "reset", "image"];
        private static readonly string[] NonTextInputs = ["hidden", .. ClickableInputs];

        /// <summary>The element's own text or naming attribute, else its label, else its tag.</summary>
        public static IResult DescribeHtmlElement(DescribeRequest request)
        {
            var target = request.TargetElement ?? new HtmlElement();
            string[] names = [target.Text?.Trim() ?? "", Attr(target, "aria-label"), Attr(target, "placeholder"), Attr(target, "title"),
                Label(target, request.Elements ?? []), Attr(target, "name"), Attr(target, "value"), Attr(target, "id"), target.Type ?? ""];
            return Results.Json(names.FirstOrDefault(n => n.Length > 0) ?? "");
        }

        public static IResult FindInputElement(FindRequest request)
            => FindElement(request, e => Is(e, "textarea", "select") || (Is(e, "input") && !NonTextInputs.Contains(Attr(e, "type").ToLowerInvariant()))
                || (e.Attributes?.Any(a => a.Key.Equals("contenteditable", StringComparison.OrdinalIgnoreCase) && a.Value != "false") ?? false));

        public static IResult FindClickableElement(FindRequest request)
            => FindElement(request, e => Is(e, "a", "button") || Attr(e, "role") == "button" || Attr(e, "onclick").Length > 0
                || (Is(e, "input") && ClickableInputs.Contains(Attr(e, "type").ToLowerInvariant())));

        /// <summary>{"Result": Id} of the candidate whose texts are closest to the description; "" if none.</summary>
        private static IResult FindElement(FindRequest request, Func<HtmlElement, bool> isCandidate)
        {
            var elements = request.Elements ?? [];
            var candidates = elements.Where(isCandidate).ToList();
            var texts = candidates.Select(e => string.Join(" ", new[] { e.Text?.Trim() ?? "", Label(e, elements), Attr(e, "placeholder"),
                Attr(e, "aria-label"), Attr(e, "name"), Attr(e, "title"), Attr(e, "value"), Attr(e, "id") }
                .Where(t => t.Length > 0).Distinct()) is { Length: > 0 } text ? text : $"{Attr(e, "type")} {e.Type}".Trim()).ToList();
            var (best, _) = Embedder.Best(request.TargetElementDescription, texts);
            return BaseHandlers.Result(best < 0 ? "" : candidates[best].Id ?? "");
        }

        /// <summary>
        /// Rows are the largest group of elements whose XPaths differ only in their last index
        /// (tr rows, li items, repeated divs) and that hold the same cell paths. Each column takes
        /// the cell path whose header and first values are closest to the column's prompt.
        /// </summary>
        public static IResult ExtractTableData(TableDataRequest request)
        {
            var columns = (request.ColumnsDefinition ?? []).ToList();
            var texts = (request.Elements ?? []).Where(e => !string.IsNullOrWhiteSpace(e.Text) && !string.IsNullOrEmpty(e.XPath)).ToList();

            // Every ancestor path of a text element may be a row; group rows by the path without its last index.
            var groups = new Dictionary<string, Dictionary<string, List<HtmlElement>>>();
            foreach (var e in texts)
                for (int end = e.XPath.Length; end > 0; end = e.XPath.LastIndexOf('/', end - 1))
                {
                    var row = e.XPath[..end];
                    var pattern = Regex.Replace(row, @"\[\d+\]$", "");
                    if (!groups.TryGetValue(pattern, out var group))
                        groups[pattern] = group = [];
                    if (!group.TryGetValue(row, out var items))
                        group[row] = items = [];
                    items.Add(e);
                }

            // The best group has enough rows, then the most cells: rows times cell paths shared by half the rows.
            var bestScore = (false, 0);
            List<string> slots = [];
            List<(string Path, Dictionary<string, string> Cells)> rows = [];
            foreach (var group in groups.Values.Where(g => g.Count >= 2))
            {
                var groupRows = group.Select(r => (Path: r.Key, Cells: Cells(r.Key, r.Value))).ToList();
                var shared = groupRows.SelectMany(r => r.Cells.Keys).GroupBy(k => k)
                    .Where(k => k.Count() * 2 >= groupRows.Count).Select(k => k.Key).ToList();
                if (shared.Count > 1)
                    shared.Remove("");
                groupRows = groupRows.Where(r => r.Cells.Keys.Count(shared.Contains) * 2 >= shared.Count).ToList();
                var score = (groupRows.Count >= request.MinExpectedItems, groupRows.Count * shared.Count);
                if (score.CompareTo(bestScore) > 0)
                    (bestScore, slots, rows) = (score, shared, groupRows);
            }
            if (rows.Count == 0 || rows.Count < request.MinExpectedItems)
                return Results.Json(new List<Dictionary<string, string>>());

            // Header cells (th outside the rows) name the slots when there is one per slot.
            var header = texts.Where(e => Is(e, "th") && !rows.Any(r => e.XPath.StartsWith(r.Path + "/"))).Select(e => e.Text.Trim()).ToList();
            var descriptions = slots.Select((s, i) => (header.Count == slots.Count ? header[i] + ": " : "")
                + string.Join(", ", rows.Take(3).Select(r => r.Cells.GetValueOrDefault(s)))).ToList();

            // Greedy: the most similar column and slot pair first, each used once.
            var queries = columns.Select(c => $"{c.Key}: {c.Value}").ToList();
            var vectors = Embedder.Encode(queries.Concat(descriptions));
            var pairs = from c in Enumerable.Range(0, columns.Count)
                        from s in Enumerable.Range(0, slots.Count)
                        orderby Embedder.Cosine(vectors[c], vectors[columns.Count + s]) descending
                        select (c, s);
            var slotOf = new Dictionary<int, string>();
            foreach (var (c, s) in pairs)
                if (!slotOf.ContainsKey(c) && !slotOf.ContainsValue(slots[s]))
                    slotOf[c] = slots[s];

            return Results.Json(rows.Select(r => Enumerable.Range(0, columns.Count).ToDictionary(c => columns[c].Key,
                c => slotOf.TryGetValue(c, out var slot) ? r.Cells.GetValueOrDefault(slot) ?? "" : "")).ToList());
        }

        /// <summary>The row's cells by path below the row; an element repeating its ancestor's text is left out.</summary>
        private static Dictionary<string, string> Cells(string row, List<HtmlElement> items)
            => items.Where(e => !items.Any(o => o.Text == e.Text && e.XPath.StartsWith(o.XPath + "/")))
                .GroupBy(e => e.XPath[row.Length..]).ToDictionary(g => g.Key, g => g.First().Text.Trim());

        /// <summary>
        /// The text of the label for the element: by its for attribute, wrapping it, or the only
        /// label beside it.
        /// </summary>
        private static string Label(HtmlElement target, IEnumerable<HtmlElement> elements)
        {
            var id = Attr(target, "id");
            var labels = elements.Where(e => e != target && Is(e, "label")).ToList();
            var beside = labels.Where(l => target.Parent != null && l.Parent == target.Parent).ToList();
            var label = labels.FirstOrDefault(l => id.Length > 0 && Attr(l, "for") == id)
                ?? labels.FirstOrDefault(l => target.Parent != null && l.XPath == target.Parent)
                ?? (beside.Count == 1 ? beside[0] : null);
            return label?.Text?.Trim() ?? "";
        }

        private static string Attr(HtmlElement e, string name)
            => e.Attributes?.FirstOrDefault(a => a.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value?.Trim() ?? "";

        private static bool Is(HtmlElement e, params string[] tags)
            => tags.Any(t => t.Equals(e.Type, StringComparison.OrdinalIgnoreCase));
    }
}
