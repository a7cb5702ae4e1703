using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using Newtonsoft.Json;

namespace BR.XPath
{
    /// <summary>
    /// A parsed XPath: its steps, which can be switched off or edited one by one, and the screenshot
    /// of the element it was taken from.
    /// </summary>
    public class XPathSettings : INotifyPropertyChanged
    {
        private string? _screenShotBase64;
        private XPathNode[] _observedNodes = [];

        public XPathSettings()
        {
            Nodes.CollectionChanged += OnNodesChanged;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Any change to a step, or to the list of steps, raises PropertyChanged for <see cref="XPath"/>.
        /// </summary>
        public ObservableCollection<XPathNode> Nodes { get; } = [];

        /// <summary>
        /// The enabled steps as text, e.g. <c>/app[@Name = 'x']/frame[@Name = 'y' and @Index = '2']</c>;
        /// empty when no step is enabled. Disabled steps before an enabled one leave <c>//</c> (any
        /// depth) in their place.
        /// </summary>
        [JsonIgnore]
        public string XPath
        {
            get
            {
                var builder = new StringBuilder();
                var skipped = false;
                foreach (var node in Nodes)
                {
                    if (!node.IsEnabled)
                    {
                        skipped = true;
                        continue;
                    }

                    builder.Append(skipped ? "//" : "/").Append(node.Name);
                    skipped = false;
                    if (node.Attributes.Count == 0)
                        continue;

                    builder.Append('[')
                        .AppendJoin(" and ", node.Attributes.Select(a => $"@{a.Name} = {Quote(a.Value)}"))
                        .Append(']');
                }

                return builder.ToString();
            }
        }

        [JsonProperty]
        public string? ScreenShotBase64
        {
            get => _screenShotBase64;
            private set
            {
                if (_screenShotBase64 == value)
                    return;

                _screenShotBase64 = value;
                OnPropertyChanged(nameof(ScreenShotBase64));
            }
        }

        public void SetScreenShotBase64(string screenShotBase64) => ScreenShotBase64 = screenShotBase64;

        /// <summary>
        /// Returns null, with the reason in <paramref name="message"/>, when the text is not a
        /// sequence of <c>/name</c> steps each optionally followed by <c>[@a = 'v' and @b = "w"]</c>.
        /// On success the message is empty.
        /// </summary>
        public static XPathSettings? TryParse(string xpath, out string message) => XPathParser.TryParse(xpath, out message);

        // XPath 1.0 literals have no escapes, so a value holding an apostrophe is put in double quotes.
        private static string Quote(string value) => value.Contains('\'') ? $"\"{value}\"" : $"'{value}'";

        private void OnNodesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Rehooking every item covers Reset, which reports no old items.
            foreach (var node in _observedNodes)
                node.PropertyChanged -= OnNodeChanged;

            _observedNodes = Nodes.ToArray();
            foreach (var node in _observedNodes)
                node.PropertyChanged += OnNodeChanged;

            OnPropertyChanged(nameof(XPath));
        }

        private void OnNodeChanged(object? sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(XPath));

        private void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
