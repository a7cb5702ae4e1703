/*
 * Plain records, one per AT-SPI interface, that carry the D-Bus properties of one accessible
 * object to the code that reads them. Because they are records, two instances holding equal values
 * compare equal. Counts, offsets and sizes are D-Bus int32 values, and the Value interface's
 * numbers are doubles.
 */
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    // The D-Bus properties of the AT-SPI interfaces, as read by each proxy's GetPropertiesAsync
    // and property-change watch. Properties that a reply leaves out keep their defaults.

    internal record AccessibleProperties
    {
        /// <summary>
        /// The default! initializers leave these strings null until a reply sets them, even though
        /// the type says they are not null.
        /// </summary>
        public string Name { get; set; } = default!;
        public string Description { get; set; } = default!;
        /// <summary>
        /// A reference to another object, given as a bus name paired with an object path. Caption,
        /// Summary and Table hold the same kind of pair.
        /// </summary>
        public (string, ObjectPath) Parent { get; set; }
        public int ChildCount { get; set; }
        public string Locale { get; set; } = default!;
        public string AccessibleId { get; set; } = default!;
        public string HelpText { get; set; } = default!;
    }

    internal record ApplicationProperties
    {
        public string ToolkitName { get; set; } = default!;
        public string Version { get; set; } = default!;
        public string AtspiVersion { get; set; } = default!;
        public int Id { get; set; }
    }

    internal record TextProperties
    {
        public int CharacterCount { get; set; }
        public int CaretOffset { get; set; }
    }

    internal record ImageProperties
    {
        public string ImageDescription { get; set; } = default!;
        public string ImageLocale { get; set; } = default!;
    }

    internal record SelectionProperties
    {
        public int NSelectedChildren { get; set; }
    }

    internal record TableProperties
    {
        public int NRows { get; set; }
        public int NColumns { get; set; }
        public (string, ObjectPath) Caption { get; set; }
        public (string, ObjectPath) Summary { get; set; }
        public int NSelectedRows { get; set; }
        public int NSelectedColumns { get; set; }
    }

    internal record TableCellProperties
    {
        public int ColumnSpan { get; set; }
        public (int, int) Position { get; set; }
        public int RowSpan { get; set; }
        public (string, ObjectPath) Table { get; set; }
    }

    internal record ValueProperties
    {
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }
        public double MinimumIncrement { get; set; }
        public double CurrentValue { get; set; }
        public string Text { get; set; } = default!;
    }
}
