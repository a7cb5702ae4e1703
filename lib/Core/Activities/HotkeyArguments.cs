using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BR.Core
{
    /// <summary>
    /// A key combination, as a step property takes it: the modifiers (Alt, Ctrl, Shift) and one key,
    /// by its number (<see cref="InputKey"/>, the Studio's key code) and its name (<see cref="Key"/>).
    /// The Studio's hotkey reader fills it from the keys pressed; <see cref="HasValue"/> tells that
    /// the combination was applied.
    /// </summary>
    public class HotkeyArguments : INotifyPropertyChanged
    {
        private bool _typeAlt;
        private bool _typeCtrl;
        private bool _typeShift;
        private int _inputKey;
        private string? _key;
        private bool _hasValue;

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool TypeALT { get => _typeAlt; set => Set(ref _typeAlt, value); }

        public bool TypeCTRL { get => _typeCtrl; set => Set(ref _typeCtrl, value); }

        public bool TypeSHIFT { get => _typeShift; set => Set(ref _typeShift, value); }

        public int InputKey { get => _inputKey; set => Set(ref _inputKey, value); }

        public string? Key { get => _key; set => Set(ref _key, value); }

        public bool HasValue { get => _hasValue; set => Set(ref _hasValue, value); }

        /// <summary>Forgets the combination.</summary>
        public void Reset()
        {
            TypeALT = false;
            TypeCTRL = false;
            TypeSHIFT = false;
            InputKey = 0;
            Key = null;
            HasValue = false;
        }

        /// <summary>The combination as it is read, such as "Ctrl + Shift + S"; empty while nothing is pressed.</summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (TypeCTRL)
            {
                parts.Add("Ctrl");
            }

            if (TypeALT)
            {
                parts.Add("Alt");
            }

            if (TypeSHIFT)
            {
                parts.Add("Shift");
            }

            if (!string.IsNullOrEmpty(Key))
            {
                parts.Add(Key);
            }

            return string.Join(" + ", parts);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
