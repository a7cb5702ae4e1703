/*
 * A generic base view builds, in code, the form that creates a file from a template, and two
 * subclasses specialize it for scripts and projects. The base constructor lays out the template
 * list, the name box, the folder row and the button row. On activation it binds them to the
 * FileCreationPageViewModel members. Subclasses pass their own title and labels, may append
 * controls to Form after the base constructor has run, and add their own activation bindings.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.Project;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

/// <summary>
/// A page of the wizard that creates a file, built in code: the template, the name, the folder
/// with its picker, and the create and cancel buttons.
/// </summary>
public abstract class FileCreationPageView<TViewModel> : ReactiveUserControl<TViewModel>
    where TViewModel : FileCreationPageViewModel
{
    private readonly ListBox _templates = new() { Height = 160d };
    private readonly TextBox _name = new();
    private readonly TextBox _location = new();
    private readonly Button _selectLocation = new() { Content = "…" };
    private readonly Button _create = new() { Classes = { "accent" } };
    private readonly Button _cancel = new() { Content = UIElements.FileCreationWindow_Cancel };

    protected FileCreationPageView(string title, string templateLabel, string nameLabel)
    {
        // The page title doubles as the Create button's caption.
        _create.Content = title;
        // Each template row shows "Name — Description" through a MultiBinding on the item. For
        // example, Name "Console" and Description "Empty app" display as "Console — Empty app".
        _templates.ItemTemplate = new FuncDataTemplate<FileTemplate>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new MultiBinding
            {
                StringFormat = "{0} — {1}",
                Bindings = { new Binding(nameof(FileTemplate.Name)), new Binding(nameof(FileTemplate.Description)) }
            }
        });
        Form = new StackPanel { Spacing = 6d, Margin = new Avalonia.Thickness(24d) };
        Form.Children.Add(new TextBlock { Text = title, FontSize = 20d });
        Form.Children.Add(new TextBlock { Text = templateLabel });
        Form.Children.Add(_templates);
        Form.Children.Add(new TextBlock { Text = nameLabel });
        Form.Children.Add(_name);
        Form.Children.Add(new TextBlock { Text = UIElements.FileCreationWindow_Location });
        var location = new DockPanel();
        // The picker button is docked right and added first, so the location box, added last,
        // fills the rest of the row.
        DockPanel.SetDock(_selectLocation, Avalonia.Controls.Dock.Right);
        location.Children.Add(_selectLocation);
        location.Children.Add(_location);
        Form.Children.Add(location);
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right };
        buttons.Children.Add(_create);
        buttons.Children.Add(_cancel);
        var page = new DockPanel();
        // The button row must be added before Form, because a DockPanel lets its last child fill
        // the remaining space, so the form takes everything above the buttons.
        DockPanel.SetDock(buttons, Avalonia.Controls.Dock.Bottom);
        buttons.Margin = new Avalonia.Thickness(24d);
        page.Children.Add(buttons);
        page.Children.Add(Form);
        Content = page;

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Templates, v => v._templates.ItemsSource).DisposeWith(d);
            // This binding is two-way: clicking a list item sets SelectedTemplate, and a change in
            // the view model moves the list selection.
            this.Bind(ViewModel, vm => vm.SelectedTemplate, v => v._templates.SelectedItem).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Name, v => v._name.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Location, v => v._location.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SelectLocation, v => v._selectLocation).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CreateCommand, v => v._create).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v._cancel).DisposeWith(d);
        });
    }

    /// <summary>The page's fields, for a page that has more.</summary>
    protected StackPanel Form { get; }
}

/// <summary>The wizard page that creates a script.</summary>
public class ScriptCreationPageView : FileCreationPageView<ScriptCreationPageViewModel>
{
    private readonly CheckBox _addToProject = new() { Content = UIElements.FileCreationWindow_AddScriptToProject };

    public ScriptCreationPageView()
        : base(UIElements.FileCreationWindow_ScriptCreationTitle, UIElements.FileCreationWindow_ScriptTemplate, UIElements.FileCreationWindow_FileName)
    {
        // The checkbox is appended after the base constructor has filled Form, so it appears as
        // the last field.
        Form.Children.Add(_addToProject);
        // This second WhenActivated block runs alongside the base class's block on each
        // activation.
        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.AddToProject, v => v._addToProject.IsChecked).DisposeWith(d);
            // The checkbox hides while CanAddToProject is false, but AddToProject stays bound and
            // keeps its value.
            this.OneWayBind(ViewModel, vm => vm.CanAddToProject, v => v._addToProject.IsVisible).DisposeWith(d);
        });
    }
}

/// <summary>The wizard page that creates a project.</summary>
public class ProjectCreationPageView : FileCreationPageView<ProjectCreationPageViewModel>
{
    /// <summary>
    /// Adds nothing to the base form; only the title and labels differ.
    /// </summary>
    public ProjectCreationPageView()
        : base(UIElements.FileCreationWindow_ProjectCreationTitle, UIElements.FileCreationWindow_ProjectTemplate, UIElements.FileCreationWindow_ProjectName)
    {
    }
}
