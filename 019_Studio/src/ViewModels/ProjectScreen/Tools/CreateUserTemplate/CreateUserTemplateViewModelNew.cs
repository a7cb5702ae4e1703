/*
 * Holds the name typed for a new user template and exposes a Create command whose body is empty.
 * Executing it only yields a Unit to subscribers, and the name decides whether it is enabled.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

/// <summary>The user template dialog: the template's name; the dialog closes with true on Create.</summary>
public class CreateUserTemplateViewModelNew : ViewModelBase, ICreateUserTemplateViewModel
{
    private string _templateName;

    public CreateUserTemplateViewModelNew(string templateName)
    {
        _templateName = templateName;
        // Create is enabled only while the name is not blank and contains none of the platform's
        // invalid file-name characters. For example, "a/b" disables it, because '/' is in that
        // set.
        Create = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.TemplateName)
            .Select(n => !string.IsNullOrWhiteSpace(n) && n.IndexOfAny(Path.GetInvalidFileNameChars()) < 0));
    }

    public string TemplateName { get => _templateName; set => this.RaiseAndSetIfChanged(ref _templateName, value); }

    public ReactiveCommand<Unit, Unit> Create { get; }
}
