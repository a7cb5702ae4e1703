using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BR.XPath
{
    /// <summary>
    /// One <c>@Name = 'Value'</c> condition of an XPath step.
    /// </summary>
    public class XPathAttribute : INotifyPropertyChanged
    {
        private string _name = string.Empty;
        private string _value = string.Empty;
        private bool _isCSharpExpression;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public string Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        /// <summary>
        /// True when <see cref="Value"/> holds C# code to evaluate rather than literal text.
        /// </summary>
        public bool IsCSharpExpression
        {
            get => _isCSharpExpression;
            set => Set(ref _isCSharpExpression, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
