/*
 * Shows either the open project's files or, when ProjectFilePath is null, a host for the view
 * model's empty-state content; both sit in one Panel and their visibility switches on that path.
 * File rows show the name, in bold for the main file. A double click or the context menu runs
 * open, rename and set-as-main with the selected file, while upload runs without a parameter. Tool
 * buttons and interactions open the dependency manager, the NuGet source editor and the master
 * setup as modal dialogs.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Tools.DependencyManager;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The project panel, built in code like the screen around it: the project's files, opened by a
/// double click and renamed or made the main script from their menu; with no project open, the
/// button that creates one.
/// </summary>
public class ProjectTreePanelView : ReactiveUserControl<ProjectTreePanelViewModel>
{
    private readonly ListBox _files = new();
    private readonly TextBlock _projectName = new() { Margin = new Avalonia.Thickness(6d, 4d), FontWeight = Avalonia.Media.FontWeight.SemiBold };
    /// <summary>
    /// Resolves and shows a view for whatever view model EmptyContent supplies.
    /// </summary>
    private readonly ViewModelViewHost _empty = new();
    private readonly DockPanel _project = new();
    private readonly MenuItem _open = new() { Header = UIElements.Controls_ProjectTree_ItemContextMenu_Open };
    private readonly MenuItem _rename = new() { Header = UIElements.Controls_ProjectTree_ItemContextMenu_RenameFile };
    private readonly MenuItem _setAsMain = new() { Header = UIElements.Controls_ProjectTree_ItemContextMenu_SetAsMain };
    private readonly MenuItem _upload = new() { Header = UIElements.Controls_ProjectTree_ContextMenu_Upload };
    private readonly Button _dependencyManager = new() { Content = UIElements.Controls_ProjectTree_DependencyManagerButton, Margin = new Avalonia.Thickness(4d, 4d, 0d, 0d) };
    private readonly Button _nugetManager = new() { Content = UIElements.Controls_ProjectTree_NugetManagerButton, Margin = new Avalonia.Thickness(4d, 4d, 0d, 0d) };

    public ProjectTreePanelView()
    {
        // Each row binds Name for its text, and a converter turns IsMain into Bold or Normal
        // weight.
        _files.ItemTemplate = new FuncDataTemplate<ProjectFileItemViewModel>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(nameof(ProjectFileItemViewModel.Name)),
            [!TextBlock.FontWeightProperty] = new Binding(nameof(ProjectFileItemViewModel.IsMain))
            {
                Converter = new Avalonia.Data.Converters.FuncValueConverter<bool, Avalonia.Media.FontWeight>(
                    isMain => isMain ? Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Normal)
            }
        });
        // One menu serves the whole list; the item entries are bound below with the list's
        // selected file as their parameter.
        _files.ContextMenu = new ContextMenu { ItemsSource = new Control[] { _open, _rename, _setAsMain, new Separator(), _upload } };
        DockPanel.SetDock(_projectName, Avalonia.Controls.Dock.Top);
        _project.Children.Add(_projectName);
        _project.Children.Add(_files);
        // Both children overlap in one Panel, and the ProjectFilePath bindings make exactly one of
        // them visible.
        var panel = new Panel();
        panel.Children.Add(_empty);
        panel.Children.Add(_project);
        Content = panel;

        // The panel's buttons, above the project's name: its dependencies and the NuGet sources.
        var tools = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Children = { _dependencyManager, _nugetManager } };
        DockPanel.SetDock(tools, Avalonia.Controls.Dock.Top);
        // The row is inserted at index 0 so it docks above the name, because a DockPanel docks
        // children in order; the file list stays last and fills the rest.
        _project.Children.Insert(0, tools);

        this.WhenActivated(d =>
        {
            // The tool bindings are made inside the activation block, so they are disposed with
            // the others on deactivation.
            BindToolWindows(d);
            this.OneWayBind(ViewModel, vm => vm.Files, v => v._files.ItemsSource).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ProjectName, v => v._projectName.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.EmptyContent, v => v._empty.ViewModel).DisposeWith(d);
            // A non-null path shows the project and hides the empty content; a null path does the
            // reverse.
            this.OneWayBind(ViewModel, vm => vm.ProjectFilePath, v => v._project.IsVisible, path => path is not null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ProjectFilePath, v => v._empty.IsVisible, path => path is null).DisposeWith(d);

            // Yields the selected file, or null when nothing is selected or the item is of another
            // type; this is the parameter for the item commands.
            var selected = this.WhenAnyValue(v => v._files.SelectedItem).Select(item => item as ProjectFileItemViewModel);
            // A double tap reads the selection at that moment and runs OpenItem with it; taps with
            // no file selected are dropped by OfType.
            _files.GetObservable(DoubleTappedEvent).Select(_ => _files.SelectedItem).OfType<ProjectFileItemViewModel>()
                .InvokeCommand(this, v => v.ViewModel!.OpenItem).DisposeWith(d);
            // Passing selected makes each menu entry execute with the current file and follow its
            // enabled state.
            this.BindCommand(ViewModel, vm => vm.OpenItem, v => v._open, selected).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.RenameItem, v => v._rename, selected).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SetAsMain, v => v._setAsMain, selected).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.UploadToMaster, v => v._upload).DisposeWith(d);
            // The setup dialog is modal over the hosting top level, which is cast to Window, and
            // its bool result becomes the interaction's output.
            this.BindInteraction(ViewModel, vm => vm.ShowMasterProjectSetupInteraction, async context =>
                context.SetOutput(await new Views.Master.MasterProjectSetupView { ViewModel = context.Input }
                    .ShowDialog<bool>((Window)TopLevel.GetTopLevel(this)!))).DisposeWith(d);
        });
    }

    /// <summary>The buttons open the dependency manager and the NuGet source editor as dialogs of the Studio's window.</summary>
    private void BindToolWindows(CompositeDisposable d)
    {
        this.BindCommand(ViewModel, vm => vm.OpenDependencyManager, v => v._dependencyManager).DisposeWith(d);
        this.BindCommand(ViewModel, vm => vm.OpenNugetSourceManager, v => v._nugetManager).DisposeWith(d);
        this.BindInteraction(ViewModel, vm => vm.ShowDependencyManagerInteraction, async context =>
        {
            // The handler awaits the dialog's closing before it sets Unit as the output, so the
            // code that raised the interaction continues only after the dialog closes.
            await new DependencyManagerView { ViewModel = context.Input }.ShowDialog(this.GetWindow());
            context.SetOutput(System.Reactive.Unit.Default);
        }).DisposeWith(d);
        this.BindInteraction(ViewModel, vm => vm.ShowNugetSourceManagerInteraction, async context =>
        {
            await new NugetSourceManagerView { ViewModel = context.Input }.ShowDialog(this.GetWindow());
            context.SetOutput(System.Reactive.Unit.Default);
        }).DisposeWith(d);
    }
}
