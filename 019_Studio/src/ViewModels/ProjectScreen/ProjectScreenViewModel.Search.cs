using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using BR;
using BR.Logic;
using BR.Logic.Scripting.Base;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools.AdvancedSearch;

namespace Studio.ViewModels.ProjectScreen;

// The advanced search: the dialog's options, the search over the open scripts, and its results panel.
public partial class ProjectScreenViewModel
{
    private AdvancedSearchViewModel? _lastSearch;

    /// <summary>
    /// The toolbar's search (Ctrl+F): asks for the text and the options, fills the results panel and
    /// brings it forward. The panel's Update runs the last search again over the scripts as they are now.
    /// </summary>
    private ReactiveCommand<Unit, Unit> CreateSearch()
    {
        SearchResultViewModel.Update = ReactiveCommand.Create(
            () => RunSearch(_lastSearch!),
            SearchResultViewModel.WhenAnyValue(x => x.SearchText).Select(_ => _lastSearch is not null));
        return ReactiveCommand.CreateFromObservable(
            () =>
            {
                var options = new AdvancedSearchViewModel();
                // The dialog may answer off the UI thread; the results panel is filled on it.
                return ShowSearchDialog.Handle(options)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Where(started => started)
                    .Do(_ =>
                    {
                        _lastSearch = options;
                        RunSearch(options);
                    })
                    .SelectMany(_ => SetActivePanelResult.Handle(Unit.Default))
                    .DefaultIfEmpty(Unit.Default);
            },
            this.WhenAnyValue(x => x.ActiveDocument).Select(document => document is not null));
    }

    /// <summary>
    /// Lists the steps whose title, text or property values match, and the parameters whose name,
    /// type or default value match, in the scripts that each one's area names.
    /// </summary>
    private void RunSearch(AdvancedSearchViewModel options)
    {
        var matches = CreateMatcher(options);
        var steps = options.IsSearchInSteps != true
            ? Enumerable.Empty<StepSearchResultViewModel>()
            : ScriptsIn(options.StepSearchArea).SelectMany(document => new ScriptWalker(document.Script).AllSteps
                .Where(step => StepTexts(step).Any(matches))
                .Select(step => new StepSearchResultViewModel(document, step, GoToStep)));
        var parameters = options.IsSearchInParametrs != true
            ? Enumerable.Empty<ParameterSearchResultViewModel>()
            : ScriptsIn(options.ParameterSearchArea).SelectMany(document => document.Script.Parameters
                .Where(parameter => matches(parameter.Name) || matches(parameter.Type.Representation()) || matches(parameter.DefaultValueExpression))
                .Select(parameter => new ParameterSearchResultViewModel(document, parameter, script => ActiveDocument = script)));
        SearchResultViewModel.Show(options.TextSearch, steps.ToList(), parameters.ToList());
    }

    private IEnumerable<ScriptDocumentViewModel> ScriptsIn(SearchArea area)
        => area == SearchArea.OpenScripts ? ScriptDocuments.ToList() : ActiveDocument is { } active ? [active] : [];

    private static IEnumerable<string?> StepTexts(AbstractStep step)
    {
        yield return step.Title;
        yield return step.Representation;
        foreach (var value in step.PropertyValues)
        {
            yield return value.ValueRepresentation;
            yield return value.OutVariableName;
            yield return value.XPathSettings?.XPath;
        }
    }

    /// <summary>Whether a text matches the options: as a regular expression or as plain text, with or without case.</summary>
    private static Func<string?, bool> CreateMatcher(AdvancedSearchViewModel options)
    {
        var text = options.TextSearch;
        if (options.IsRegex == true)
        {
            var regex = new Regex(text, options.IgnoreCase == true ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.None);
            return value => value is not null && regex.IsMatch(value);
        }

        var comparison = options.IgnoreCase == true ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        return value => value is not null && value.Contains(text, comparison);
    }
}
