using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools.AdvancedSearch;

/// <summary>Where a search looks: the active script or every open one.</summary>
public enum SearchArea
{
    [Display(Name = "In the active script")]
    ActiveScript,

    [Display(Name = "In the open scripts")]
    OpenScripts,
}

/// <summary>
/// The advanced search dialog: the text, how it matches, and where it is looked for. The dialog
/// closes when <see cref="StartSearch"/> runs; the screen then searches with these options.
/// </summary>
public class AdvancedSearchViewModel : ViewModelBase
{
    private bool? _isRegex = false;
    private bool? _ignoreCase = true;
    private bool? _isSearchInSteps = true;
    private bool? _isSearchInParametrs = false;
    private string _textSearch = string.Empty;
    private SearchArea _stepSearchArea;
    private SearchArea _parameterSearchArea;

    public AdvancedSearchViewModel()
    {
        StartSearch = ReactiveCommand.Create(() => { }, this.WhenAnyValue(
            x => x.TextSearch, x => x.IsSearchInSteps, x => x.IsSearchInParametrs, x => x.IsRegex,
            (text, inSteps, inParameters, isRegex) => !string.IsNullOrEmpty(text) && (inSteps == true || inParameters == true)
                && (isRegex != true || IsValidRegex(text))));
    }

    public bool? IsRegex { get => _isRegex; set => this.RaiseAndSetIfChanged(ref _isRegex, value); }

    public bool? IgnoreCase { get => _ignoreCase; set => this.RaiseAndSetIfChanged(ref _ignoreCase, value); }

    public bool? IsSearchInSteps { get => _isSearchInSteps; set => this.RaiseAndSetIfChanged(ref _isSearchInSteps, value); }

    public bool? IsSearchInParametrs { get => _isSearchInParametrs; set => this.RaiseAndSetIfChanged(ref _isSearchInParametrs, value); }

    public string TextSearch { get => _textSearch; set => this.RaiseAndSetIfChanged(ref _textSearch, value); }

    public SearchArea[] SearchAreas { get; } = Enum.GetValues<SearchArea>();

    public SearchArea StepSearchArea { get => _stepSearchArea; set => this.RaiseAndSetIfChanged(ref _stepSearchArea, value); }

    public SearchArea ParameterSearchArea { get => _parameterSearchArea; set => this.RaiseAndSetIfChanged(ref _parameterSearchArea, value); }

    public ReactiveCommand<Unit, Unit> StartSearch { get; }

    private static bool IsValidRegex(string text)
    {
        try
        {
            _ = new Regex(text);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
