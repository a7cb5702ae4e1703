/*
 * Keeps one observable list of selectable types. The built-in types from the name dictionary come
 * first and placeholder items always stay at the end. User types are inserted just before the
 * placeholders, and a type already in the list is rejected. Callers see the list only through a
 * read-only wrapper that forwards its change notifications.
 */
using BR;
using DynamicData;
using Evvivio.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using UI.Resources;

namespace UI.Assistive;

public static class TypesManager
{
    /// <summary>
    /// The keys of this dictionary seed AvailableTypes, and they also decide whether
    /// GetUserFriendlyName puts a simple name in front of a type's representation.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, string> _simpleTypeNames =
        new Dictionary<Type, string>
        {
            [typeof(object)] = SimpleTypeNames.Object,
            [typeof(bool)] = SimpleTypeNames.Bool,
            [typeof(int)] = SimpleTypeNames.Int32,
            [typeof(double)] = SimpleTypeNames.Double,
            [typeof(string)] = SimpleTypeNames.String,
            [typeof(DataTable)] = SimpleTypeNames.DataTable,
            [typeof(List<object>)] = SimpleTypeNames.ListObject,
            [typeof(List<string>)] = SimpleTypeNames.ListString,
            [typeof(Dictionary<string, object>)] = SimpleTypeNames.DictionaryStringObject,
            [typeof(FilePath)] = SimpleTypeNames.FileInfo,
            [typeof(DirectoryPath)] = SimpleTypeNames.DirectoryInfo
        };

    private static readonly TypeItem[] _placeholders =
        new TypeItem[]
        {
            Placeholders.NewItem
        };

    private static readonly ObservableCollection<TypeItem> _availableTypes = new();

    /// <summary>
    /// Simple types are added first and placeholders last, so the tail that AddUserType counts on
    /// holds exactly the placeholders.
    /// </summary>
    static TypesManager()
    {
        _availableTypes.AddRange(
            _simpleTypeNames.Select(kvp => new TypeItem(kvp.Key)));

        _availableTypes.AddRange(_placeholders);

        AvailableTypes = new ReadOnlyObservableCollection<TypeItem>(_availableTypes);
    }

    public static ReadOnlyObservableCollection<TypeItem> AvailableTypes { get; }

    public static TypeItem AddUserType(Type type)
    {
        // Returns null, not the existing item, when the type is already listed.
        if (FindType(type) is not null) return null;

        TypeItem typeItem = new TypeItem(type);
        // Inserting at Count minus the placeholder count keeps the placeholders last. With 11
        // simple types and 1 placeholder there are 12 items, so the new type goes to index 11 and
        // the placeholder moves to 12.
        _availableTypes.Insert(_availableTypes.Count - _placeholders.Length, typeItem);

        return typeItem;
    }

    public static TypeItem FindType(Type type)
    {
        return _availableTypes.FirstOrDefault(ti => ti.Type == type);
    }

    internal static string GetUserFriendlyName(Type type)
    {
        // A known type gets its simple name followed by its representation in parentheses; any
        // other type gets only the representation.
        if (_simpleTypeNames.TryGetValue(type, out var typeSimpleName))
            return typeSimpleName + $" ({type.Representation()})";
        else return type.Representation();
    }

    public static class Placeholders
    {
        public static TypeItem NewItem { get; } = new NewItemPlaceholderTypeItem();
    }
}
