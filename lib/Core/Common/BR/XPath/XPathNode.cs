using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BR.XPath
{
    /// <summary>
    /// One step of an XPath: an element name and the attribute conditions it must meet.
    /// </summary>
    public class XPathNode : INotifyPropertyChanged
    {
        private bool _isEnabled = true;
        private string _name = string.Empty;
        private XPathAttribute[] _observedAttributes = [];

        public XPathNode()
        {
            Attributes.CollectionChanged += OnAttributesChanged;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A disabled step is left out of <see cref="XPathSettings.XPath"/>.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        /// <summary>
        /// Raises PropertyChanged for this property when an attribute is added, removed or edited.
        /// </summary>
        public ObservableCollection<XPathAttribute> Attributes { get; } = [];

        private void OnAttributesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Rehooking every item covers Reset, which reports no old items.
            foreach (var attribute in _observedAttributes)
                attribute.PropertyChanged -= OnAttributeChanged;

            _observedAttributes = Attributes.ToArray();
            foreach (var attribute in _observedAttributes)
                attribute.PropertyChanged += OnAttributeChanged;

            OnPropertyChanged(nameof(Attributes));
        }

        private void OnAttributeChanged(object? sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(Attributes));

        private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string? propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
