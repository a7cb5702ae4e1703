using System.Reactive;
using System.Reactive.Linq;
using BR.Engine;
using BR.Logic;
using BR.Logic.Scripting.Base;
using Microsoft.CodeAnalysis.CSharp;
using ReactiveUI;
using Studio.Text;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>
/// The rename dialog of a variable written in an expression: finds how often the script uses the
/// name, and takes a new name that is a valid C# name and no other variable's.
/// </summary>
public class RenameVariableViewModel : ViewModelBase
{
    private readonly VariableSearchService _searchService;
    private readonly ScriptDocumentViewModel _scriptDocument;
    private readonly Context _context;
    private string? _newEntityName;
    private int _referencesCount;

    public RenameVariableViewModel(VariableSearchService searchService, ScriptDocumentViewModel scriptDocument, Context context,
        StepPropertyValue? stepPropertyValue, string name)
    {
        _searchService = searchService;
        _scriptDocument = scriptDocument;
        _context = context;
        StepPropertyValue = stepPropertyValue;
        NameOfEntityToRename = name;
        _newEntityName = name;
        Find = ReactiveCommand.Create(CountReferences);
        Find.Subscribe(count => ReferencesCount = count);
        Rename = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.NewEntityName).Select(IsValidNewName));
    }

    /// <summary>The property whose expression the rename started from; none from the variables panel.</summary>
    public StepPropertyValue? StepPropertyValue { get; }

    public string? NameOfEntityToRename { get; }

    public string? NewEntityName
    {
        get => _newEntityName;
        set => this.RaiseAndSetIfChanged(ref _newEntityName, value);
    }

    /// <summary>The uses found by <see cref="Find"/>.</summary>
    public int ReferencesCount
    {
        get => _referencesCount;
        private set => this.RaiseAndSetIfChanged(ref _referencesCount, value);
    }

    /// <summary>
    /// Counts the uses of the name: as a variable of the step's context, and in the expressions of
    /// the script's steps.
    /// </summary>
    public ReactiveCommand<Unit, int> Find { get; }

    /// <summary>Accepts the new name; the dialog closes with true.</summary>
    public ReactiveCommand<Unit, Unit> Rename { get; }

    private int CountReferences()
    {
        var name = NameOfEntityToRename!;
        var count = _context.Contains(name) ? 1 : 0;
        foreach (var step in new ScriptWalker(_scriptDocument.Script).AllSteps)
        {
            count += step switch
            {
                PropertySet set => _searchService.CountInText(set.Expression, name),
                _ => step.PropertyValues.Sum(v => _searchService.CountInText(v.Expression, name))
            };
        }

        return count;
    }

    private bool IsValidNewName(string? name)
        => !string.IsNullOrWhiteSpace(name)
           && SyntaxFacts.IsValidIdentifier(name)
           && SyntaxFacts.GetKeywordKind(name) == SyntaxKind.None
           && (name == NameOfEntityToRename || !_context.Contains(name));
}
