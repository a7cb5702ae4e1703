/*
 * Holds a snapshot of properties together with the names reported as changed and as invalidated.
 */
using System;

namespace Activities.Desktop.Linux.Core
{
    internal class PropertyChanges<TProperties>
    {
        public PropertyChanges(TProperties properties, string[] changed, string[] invalidated)
        {
            Properties = properties;
            Invalidated = invalidated;
            Changed = changed;
        }

        public TProperties Properties { get; }

        public string[] Invalidated { get; }

        public string[] Changed { get; }

        /// <summary>
        /// Lookup is a linear search with exact, case-sensitive string equality, and it throws if
        /// the array is null.
        /// </summary>
        public bool HasChanged(string property)
            => Array.IndexOf(Changed, property) != -1;

        public bool IsInvalidated(string property)
            => Array.IndexOf(Invalidated, property) != -1;
    }
}
