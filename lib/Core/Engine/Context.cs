/*
 * Holds a running script's variables by name, with every access locked on the dictionary so
 * several threads see one consistent map. Set always converts the value through ValueConverter to
 * the type the variable was first declared with. VariableSet is raised after the lock is released.
 */
namespace BR.Engine
{
    /// <summary>The variables of a running script.</summary>
    public class Context
    {
        /// <summary>
        /// The default string comparer makes names ordinal and case-sensitive.
        /// </summary>
        private readonly Dictionary<string, ContextVariable> _variables = new();

        /// <summary>Raised after a variable is set, on the thread that set it.</summary>
        public event EventHandler<ContextVariable>? VariableSet;

        public IEnumerable<ContextVariable> Variables
        {
            get
            {
                lock (_variables)
                {
                    // Returns a copy, so callers can enumerate while other threads set variables.
                    // The ContextVariable objects are shared, though, and their Value can still
                    // change.
                    return _variables.Values.ToList();
                }
            }
        }

        public bool Contains(string name)
        {
            lock (_variables)
            {
                return _variables.ContainsKey(name);
            }
        }

        public object? Get(string name)
        {
            lock (_variables)
            {
                return _variables.TryGetValue(name, out var variable)
                    ? variable.Value
                    : throw new KeyNotFoundException($"There is no variable {name}.");
            }
        }

        /// <summary>Sets a variable, declaring it with <paramref name="type"/> when it is new.</summary>
        public void Set(string name, Type type, object? value)
        {
            ContextVariable? variable;
            lock (_variables)
            {
                if (_variables.TryGetValue(name, out variable))
                {
                    // An existing variable keeps its first type and the type argument is ignored.
                    // After Set("n", typeof(int), 1), Set("n", typeof(string), "2") converts "2"
                    // with int as the target.
                    variable.Value = ValueConverter.Convert(value, variable.Type);
                }
                else
                {
                    _variables[name] = variable = new ContextVariable(name, type, ValueConverter.Convert(value, type));
                }
            }

            // Raised outside the lock, so a slow handler does not hold other threads away from the
            // variables.
            VariableSet?.Invoke(this, variable);
        }
    }

    public class ContextVariable
    {
        internal ContextVariable(string name, Type type, object? value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; }

        public Type Type { get; }

        /// <summary>
        /// Settable only within this assembly. Context sets it while holding its lock.
        /// </summary>
        public object? Value { get; internal set; }
    }
}
