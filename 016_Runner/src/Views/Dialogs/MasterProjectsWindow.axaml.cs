using Avalonia.Controls;
using BR.Master.Projects;
using ReactiveUI;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Logging;

namespace Runner.Views.Dialogs;

/// <summary>
/// The master projects window over a <see cref="MasterTasksViewModel"/>: the projects of the
/// connected master, each with a box to tick; those already taken as master task contacts say so.
/// OK downloads the ticked projects through the view model, which makes or updates their contacts
/// and marks them <see cref="MasterProjectFinalInfo.Edited"/>; Cancel changes nothing.
/// </summary>
public partial class MasterProjectsWindow : Window
{
    private readonly MasterTasksViewModel? _viewModel;
    private readonly List<ProjectRow> _rows = new();

    public MasterProjectsWindow()
    {
        InitializeComponent();
        okButton.Click += async (_, _) => await AcceptAsync();
        cancelButton.Click += (_, _) => Close(false);
    }

    public MasterProjectsWindow(MasterTasksViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        connectionText.Text = viewModel.ConnectedContact.DisplayName;
        emptyText.IsVisible = false;
        Opened += async (_, _) => await LoadProjectsAsync();
    }

    private async Task LoadProjectsAsync()
    {
        try
        {
            _rows.AddRange((await _viewModel!.GetMasterProjectsAsync()).Select(project => new ProjectRow(project,
                _viewModel.MasterProjectsFinalInfo.FirstOrDefault(x => x.MasterTaskContact.StoredMasterProjectId == project.Id))));
            projectsList.ItemsSource = _rows;
            emptyText.IsVisible = _rows.Count == 0;
        }
        catch (Exception exception)
        {
            ShowError(exception);
        }
    }

    private async Task AcceptAsync()
    {
        okButton.IsEnabled = false;
        try
        {
            foreach (var row in _rows.Where(x => x.IsChecked))
                await _viewModel!.AddMasterProjectAsync(row.Project);
            Close(true);
        }
        catch (Exception exception)
        {
            ShowError(exception);
            okButton.IsEnabled = true;
        }
    }

    private void ShowError(Exception exception)
    {
        RunnerLogger.Error(exception.Message);
        emptyText.Text = exception.Message;
        emptyText.IsVisible = true;
    }

    /// <summary>One line of the list: a project of the master and whether it is ticked.</summary>
    public sealed class ProjectRow : ReactiveObject
    {
        private bool _isChecked;

        public ProjectRow(MasterProject project, MasterProjectFinalInfo? taken)
        {
            Project = project;
            Taken = taken;
        }

        internal MasterProject Project { get; }

        /// <summary>The master task contact already made of the project, if any.</summary>
        internal MasterProjectFinalInfo? Taken { get; }

        public string Name => Project.Name;

        public string Details => string.Join("  ", new[]
        {
            Project.Version is null ? null : $"v{Project.Version}",
            Taken is null ? null : $"{Taken.MasterTaskContact.DisplayStyle.DisplayName} v{Taken.MasterTaskContact.Version}",
            Project.Description
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

        public bool IsChecked
        {
            get => _isChecked;
            set => this.RaiseAndSetIfChanged(ref _isChecked, value);
        }
    }
}
