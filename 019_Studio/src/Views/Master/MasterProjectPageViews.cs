/*
 * Three upload-to-master pages are built in code and share the MasterPage factory for their title,
 * labels, self-hiding notes, red error notes and bottom button row. Each view keeps its controls
 * as fields and binds them on activation. Editable boxes bind two-way, messages bind one-way and
 * buttons bind to commands. Status notes are computed in the view from the loading, connection and
 * project-count flags. The upload page closes its window with true whenever the Upload command
 * produces a result.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Master;

namespace Studio.Views.Master;

/// <summary>The pages of the upload to the master, built in code like the wizard's: a title, the fields, the buttons at the bottom.</summary>
internal static class MasterPage
{
    /// <summary>
    /// Every page starts from this stack with the title as its first child, and callers append
    /// their fields in display order.
    /// </summary>
    public static StackPanel Form(string title)
    {
        var form = new StackPanel { Spacing = 6d, Margin = new Avalonia.Thickness(8d) };
        form.Children.Add(new TextBlock { Text = title, FontSize = 18d });
        return form;
    }

    public static TextBlock Label(string text, string? toolTip = null)
    {
        var label = new TextBlock { Text = text };
        // A null tooltip is passed straight through, so a label without one shows no tip.
        ToolTip.SetTip(label, toolTip);
        return label;
    }

    /// <summary>A text shown only while it says something.</summary>
    public static TextBlock Note()
    {
        var note = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        // The subscription hides the block whenever its text is null or empty. For example,
        // VersionError going from a message to null hides the error line, and the hidden line
        // takes no space in the stack.
        note.GetObservable(TextBlock.TextProperty).Subscribe(text => note.IsVisible = !string.IsNullOrEmpty(text));
        return note;
    }

    public static TextBlock Error()
    {
        var error = Note();
        // Only the colour differs from Note, so an error also disappears while it is empty.
        error.Foreground = Avalonia.Media.Brushes.Firebrick;
        return error;
    }

    /// <summary>The page: the form above, the buttons at the bottom right.</summary>
    public static Control Page(Control form, params Button[] buttons)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Avalonia.Thickness(8d) };
        // Buttons appear left to right in argument order, so the first one passed is the leftmost.
        foreach (var button in buttons)
        {
            row.Children.Add(button);
        }

        var page = new DockPanel();
        DockPanel.SetDock(row, Avalonia.Controls.Dock.Bottom);
        page.Children.Add(row);
        // The scroll viewer is added after the docked row, so it fills the rest of the page; a
        // long form scrolls while the buttons stay in view.
        page.Children.Add(new ScrollViewer { Content = form });
        return page;
    }
}

/// <summary>The page that creates a master project.</summary>
public class MasterProjectCreatingView : ReactiveUserControl<MasterProjectCreatingViewModel>
{
    private readonly TextBox _name = new();
    private readonly TextBox _version = new();
    private readonly TextBox _description = new() { AcceptsReturn = true, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Height = 60d };
    /// <summary>
    /// The factory runs in the field initializers, so each note already hides itself on empty text
    /// before any binding sets that text.
    /// </summary>
    private readonly TextBlock _versionError = MasterPage.Error();
    private readonly TextBlock _status = MasterPage.Note();
    private readonly Button _create = new() { Content = UIElements.MasterProjectCreating_Button_Create, Classes = { "accent" } };
    private readonly Button _back = new() { Content = UIElements.MasterProjectCreating_Button_Back };

    public MasterProjectCreatingView()
    {
        var form = MasterPage.Form(UIElements.MasterProjectCreating_Title);
        form.Children.Add(MasterPage.Label(UIElements.MasterProjectCreating_TextBlock_Name, UIElements.MasterProjectCreating_ToolTipName));
        form.Children.Add(_name);
        form.Children.Add(MasterPage.Label(UIElements.MasterProjectCreating_TextBlock_Version, UIElements.MasterProjectCreating_ToolTipVersion));
        form.Children.Add(_version);
        form.Children.Add(_versionError);
        form.Children.Add(MasterPage.Label(UIElements.MasterProjectCreating_TextBlock_Description, UIElements.MasterProjectCreating_ToolTipDescription));
        form.Children.Add(_description);
        form.Children.Add(_status);
        // Create is passed before Back, so it sits on the left.
        Content = MasterPage.Page(form, _create, _back);

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.Name, v => v._name.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Version, v => v._version.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Description, v => v._description.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.VersionError, v => v._versionError.Text).DisposeWith(d);
            // The status text is chosen by priority. While loading, it shows the loading message
            // whatever the connection state. Otherwise it is null when connected, which hides the
            // note, or the no-connection message when not connected. For example, loading false
            // and connected false gives the no-connection text.
            this.WhenAnyValue(v => v.ViewModel!.IsLoading, v => v.ViewModel!.IsConnected,
                    (loading, connected) => loading ? UIElements.MasterProjectCreating_Status_Loading
                        : connected ? null : UIElements.MasterProjectViewModel_NoConnectionLabel)
                .BindTo(this, v => v._status.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Create, v => v._create).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Back, v => v._back).DisposeWith(d);
        });
    }
}

/// <summary>The page that lists the master's projects to select one.</summary>
public class MasterProjectSelectView : ReactiveUserControl<MasterProjectSelectViewModel>
{
    /// <summary>
    /// A read-only, single-selection grid whose two columns bind Name and Version on each row item
    /// by path; the Name column takes the spare width.
    /// </summary>
    private readonly DataGrid _projects = new()
    {
        IsReadOnly = true,
        SelectionMode = DataGridSelectionMode.Single,
        Height = 220d,
        Columns =
        {
            new DataGridTextColumn { Header = UIElements.MasterProjectViewModel_DataGrid_NameColumn, Binding = new Binding("Name"), Width = new DataGridLength(1d, DataGridLengthUnitType.Star) },
            new DataGridTextColumn { Header = UIElements.MasterProjectViewModel_DataGrid_VersionColumn, Binding = new Binding("Version") }
        }
    };

    private readonly TextBlock _status = MasterPage.Note();
    private readonly Button _select = new() { Content = UIElements.Controls_MasterUpload_SelectButton, Classes = { "accent" } };
    private readonly Button _back = new() { Content = UIElements.Controls_MasterUpload_BackButton };

    public MasterProjectSelectView()
    {
        var form = MasterPage.Form(UIElements.Controls_MasterUpload_SelectProjectTitle);
        form.Children.Add(_projects);
        form.Children.Add(_status);
        Content = MasterPage.Page(form, _select, _back);

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Projects, v => v._projects.ItemsSource).DisposeWith(d);
            // This binding is two-way, so a row clicked in the grid becomes SelectedProject.
            this.Bind(ViewModel, vm => vm.SelectedProject, v => v._projects.SelectedItem).DisposeWith(d);
            // The status text is chosen by priority: the loading message first, then no
            // connection, then no projects. It is null, and so hidden, only when loading has
            // finished, the connection is up and the list is not empty. For example, loading
            // false, connected true and none true shows the no-projects text.
            this.WhenAnyValue(v => v.ViewModel!.IsLoading, v => v.ViewModel!.HasNoProjects, v => v.ViewModel!.IsConnected,
                    (loading, none, connected) => loading ? UIElements.Controls_MasterUpload_LoadingLabel
                        : !connected ? UIElements.MasterProjectViewModel_NoConnectionLabel
                        : none ? UIElements.MasterProjectViewModel_NoAvailableProjects : null)
                .BindTo(this, v => v._status.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Select, v => v._select).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Back, v => v._back).DisposeWith(d);
        });
    }
}

/// <summary>
/// The page that uploads the project as a new version of its master project; the window closes
/// once it is uploaded.
/// </summary>
public class MasterProjectUploadView : ReactiveUserControl<MasterProjectUploadViewModel>
{
    private readonly TextBlock _projectName = new();
    private readonly TextBlock _masterId = new();
    private readonly TextBlock _currentVersion = new();
    private readonly TextBlock _description = MasterPage.Note();
    private readonly TextBox _newVersion = new();
    private readonly TextBlock _versionError = MasterPage.Error();
    private readonly CheckBox _makeCurrent = new() { Content = UIElements.Controls_MasterUpload_MakeActualLabel };
    private readonly TextBlock _status = MasterPage.Note();
    private readonly Button _upload = new() { Content = UIElements.Controls_MasterUpload_UploadProjectButton, Classes = { "accent" } };

    public MasterProjectUploadView()
    {
        var form = MasterPage.Form(UIElements.Controls_ProjectTree_ContextMenu_Upload);
        // Two columns hold the labels at auto width and the values in the remaining width; the
        // four auto rows match the four AddField calls below.
        var fields = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"), ColumnSpacing = 12d, RowSpacing = 4d };
        AddField(fields, 0, UIElements.Controls_MasterUpload_ProjectNameLabel, _projectName);
        AddField(fields, 1, UIElements.Controls_MasterUpload_MasterIdLabel, _masterId);
        AddField(fields, 2, UIElements.Controls_MasterUpload_CurrentVersionLabel, _currentVersion);
        // The description value is a Note, so its cell hides when the project has no description,
        // while the label stays.
        AddField(fields, 3, UIElements.Controls_MasterUpload_DescriptionLabel, _description);
        form.Children.Add(fields);
        form.Children.Add(MasterPage.Label(UIElements.Controls_MasterUpload_NewVersionLabel));
        form.Children.Add(_newVersion);
        form.Children.Add(_versionError);
        form.Children.Add(_makeCurrent);
        form.Children.Add(_status);
        Content = MasterPage.Page(form, _upload);

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Project.Name, v => v._projectName.Text).DisposeWith(d);
            // The Id is turned into text with ToString for the TextBlock.
            this.OneWayBind(ViewModel, vm => vm.Project.Id, v => v._masterId.Text, id => id.ToString()).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CurrentVersion, v => v._currentVersion.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Project.Description, v => v._description.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.NewVersion, v => v._newVersion.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.VersionError, v => v._versionError.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.MakeCurrent, v => v._makeCurrent.IsChecked).DisposeWith(d);
            // The uploading message shows only while IsUploading is true; false maps to null,
            // which hides the note.
            this.OneWayBind(ViewModel, vm => vm.IsUploading, v => v._status.Text,
                uploading => uploading ? UIElements.Controls_MasterUpload_UploadingStatusLabel : null).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Upload, v => v._upload).DisposeWith(d);
            // Every value the Upload command produces closes the hosting window with true. If the
            // top level is not a Window, the cast yields null and nothing closes. An execution
            // that fails produces no value here, so the window stays open.
            this.WhenAnyObservable(v => v.ViewModel!.Upload).Subscribe(_ => (TopLevel.GetTopLevel(this) as Window)?.Close(true)).DisposeWith(d);
        });
    }

    /// <summary>
    /// Puts the label in column 0 and the value in column 1 of the given row, using attached
    /// properties; each value control can sit in only one grid.
    /// </summary>
    private static void AddField(Grid grid, int row, string label, Control value)
    {
        var text = MasterPage.Label(label);
        Grid.SetRow(text, row);
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        grid.Children.Add(text);
        grid.Children.Add(value);
    }
}
