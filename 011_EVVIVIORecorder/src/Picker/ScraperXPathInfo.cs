using BR.XPath;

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
            foreach (var (a, b) in firstNodes.Zip(secondNodes))
            {
                var name = a.Name == b.Name ? a.Name : WithoutPosition(a.Name);
                if (a.Name != b.Name && name != WithoutPosition(b.Name))
                {
                    return false;
                }

                var node = new XPathNode { Name = name };
                foreach (var attribute in a.Attributes.Where(x => b.Attributes.Any(y => y.Name == x.Name && y.Value == x.Value)))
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

        private static string WithoutPosition(string name) => Regex.Replace(name, @"(\[\d+\])+$", "");
    }
}
