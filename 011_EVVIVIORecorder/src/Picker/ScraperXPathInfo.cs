using BR.XPath;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVVIVIO.Recorder.Picker
{
    /// <summary>The columns picked for scraping: one XPath each, that finds the column's cells.</summary>
    public sealed class ScraperXPathInfo
    {
        public List<XPathSettings> Columns { get; } = [];

        /// <summary>
        /// Adds the column of which the user picked two cells: the XPath of both, with the positions
        /// and the attributes in which they differ left out. False when the two are not cells of one
        /// column (their paths differ in depth or in element names).
        /// </summary>
        public bool AddColumn(XPathSettings first, XPathSettings second)
        {
            var firstNodes = first.Nodes.Where(n => n.IsEnabled).ToList();
            var secondNodes = second.Nodes.Where(n => n.IsEnabled).ToList();
            if (firstNodes.Count != secondNodes.Count)
            {
                return false;
            }

            var column = new XPathSettings();
            var sameParent = true;
            foreach (var (a, b) in firstNodes.Zip(secondNodes))
            {
                var name = a.Name == b.Name ? a.Name : WithoutPosition(a.Name);
                if (a.Name != b.Name && name != WithoutPosition(b.Name))
                {
                    return false;
                }

                // Cells that stand side by side under their table, as a desktop table's do, are one
                // column every so many cells: the step between the two picked ones.
                if (sameParent && column.Nodes.Count == firstNodes.Count - 1
                    && int.TryParse(IndexOf(a), out var firstIndex) && int.TryParse(IndexOf(b), out var secondIndex)
                    && Math.Abs(firstIndex - secondIndex) > 1)
                {
                    var step = Math.Abs(firstIndex - secondIndex);
                    name += $"[@Index mod {step} = {firstIndex % step}]";
                }

                var shared = a.Attributes.Where(x => b.Attributes.Any(y => y.Name == x.Name && y.Value == x.Value)).ToList();
                sameParent &= a.Name == b.Name && shared.Count == a.Attributes.Count && shared.Count == b.Attributes.Count;
                var node = new XPathNode { Name = name };
                foreach (var attribute in shared)
                {
                    node.Attributes.Add(new XPathAttribute { Name = attribute.Name, Value = attribute.Value });
                }

                column.Nodes.Add(node);
            }

            if (first.ScreenShotBase64 != null)
            {
                column.SetScreenShotBase64(first.ScreenShotBase64);
            }

            Columns.Add(column);
            return true;
        }

        private static string? IndexOf(XPathNode node) => node.Attributes.FirstOrDefault(x => x.Name == "Index")?.Value;

        private static string WithoutPosition(string name) => Regex.Replace(name, @"(\[\d+\])+$", "");
    }
}
