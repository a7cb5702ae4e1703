using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace UI.ViewModels.TypeBrowser;

/// <summary>
/// Finds a type for a script parameter among the given types by a part of its name, and builds
/// it: a generic type is given its type arguments, written by name and separated by commas
/// (for <c>Dictionary`2</c>: <c>String, Int32</c>). <see cref="CreatedType"/> holds the result;
/// it stays null when nothing was created.
/// </summary>
public class TypeBrowserViewModel : ReactiveObject
{
    private const int MaxFoundTypes = 200;

    private readonly IReadOnlyList<Type> _allTypes;
    private string _searchText = string.Empty;
    private Type? _selectedType;
    private string _genericArgumentsText = string.Empty;
    private Type? _createdType;
    private readonly ObservableAsPropertyHelper<IReadOnlyList<Type>> _foundTypes;

    public TypeBrowserViewModel(IEnumerable<Type> allTypes)
    {
        _allTypes = allTypes.ToList();
        _foundTypes = this.WhenAnyValue(x => x.SearchText)
                          .Select(Find)
                          .ToProperty(this, x => x.FoundTypes, Find(string.Empty));

        var canCreate = this.WhenAnyValue(x => x.SelectedType, x => x.GenericArgumentsText, (type, _) => type is not null && BuildType() is not null);
        CreateCommand = ReactiveCommand.Create(() =>
        {
            CreatedType = BuildType();
            return CreatedType!;
        }, canCreate);
    }

    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value ?? string.Empty);
    }

    /// <summary>The types whose full name holds the search text, the shortest names first; at most 200.</summary>
    public IReadOnlyList<Type> FoundTypes => _foundTypes.Value;

    public Type? SelectedType
    {
        get => _selectedType;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedType, value);
            this.RaisePropertyChanged(nameof(IsGenericTypeSelected));
        }
    }

    /// <summary>Whether the selected type needs type arguments.</summary>
    public bool IsGenericTypeSelected => SelectedType?.IsGenericTypeDefinition == true;

    /// <summary>The type arguments of a generic type, by name or full name, separated by commas.</summary>
    public string GenericArgumentsText
    {
        get => _genericArgumentsText;
        set => this.RaiseAndSetIfChanged(ref _genericArgumentsText, value ?? string.Empty);
    }

    /// <summary>The type built by <see cref="CreateCommand"/>; null until then.</summary>
    public Type? CreatedType
    {
        get => _createdType;
        private set => this.RaiseAndSetIfChanged(ref _createdType, value);
    }

    /// <summary>Builds the selected type (with its arguments); the browser then closes.</summary>
    public ReactiveCommand<Unit, Type> CreateCommand { get; }

    private IReadOnlyList<Type> Find(string text)
        => _allTypes.Where(t => text.Length == 0 || (t.FullName ?? t.Name).Contains(text, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(t => t.Name.Length)
                    .ThenBy(t => t.FullName, StringComparer.Ordinal)
                    .Take(MaxFoundTypes)
                    .ToList();

    private Type? BuildType()
    {
        if (SelectedType is not { } type)
        {
            return null;
        }

        if (!type.IsGenericTypeDefinition)
        {
            return type;
        }

        var names = GenericArgumentsText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (names.Length != type.GetGenericArguments().Length)
        {
            return null;
        }

        var arguments = names.Select(FindByName).ToArray();
        if (arguments.Any(a => a is null))
        {
            return null;
        }

        try
        {
            return type.MakeGenericType(arguments!);
        }
        catch (ArgumentException)
        {
            return null; // an argument breaks one of the type's constraints
        }
    }

    private Type? FindByName(string name)
        => _allTypes.FirstOrDefault(t => t.FullName == name && !t.IsGenericTypeDefinition)
           ?? _allTypes.FirstOrDefault(t => t.Name == name && !t.IsGenericTypeDefinition);
}
