using Avalonia.Controls;
using ReactiveUI;
using Runner.Core.ViewModels.Contacts.Tasks;

namespace Runner.Views.Dialogs;

/// <summary>
/// The master projects window over a <see cref="MasterTasksViewModel"/>: the projects of the
/// connected master that are master task contacts, each with a box to tick. OK marks the ticked
/// ones <see cref="MasterProjectFinalInfo.Edited"/> (the view model then refreshes them);
/// Cancel leaves every entry as it came.
/// </summary>
public partial class MasterProjectsWindow : Window
{
    private readonly List<ProjectRow> _rows = new();

    public MasterProjectsWindow()
    {
        InitializeComponent();
        okButton.Click += (_, _) => Accept();
        cancelButton.Click += (_, _) => Close(false);
    }

    public MasterProjectsWindow(MasterTasksViewModel viewModel) : this()
    {
        connectionText.Text = viewModel.ConnectedContact.DisplayName;
        _rows.AddRange(viewModel.MasterProjectsFinalInfo.Select(info => new ProjectRow(info)));
        projectsList.ItemsSource = _rows;
        emptyText.IsVisible = _rows.Count == 0;
    }

    private void Accept()
    {
        foreach (var row in _rows)
            row.Info.Edited = row.IsChecked;
        Close(true);
    }

    /// <summary>One line of the list: a project and whether it is ticked.</summary>
    public sealed class ProjectRow : ReactiveObject
    {
        private bool _isChecked;

        public ProjectRow(MasterProjectFinalInfo info)
        {
            Info = info;
            _isChecked = info.Edited;
        }

        internal MasterProjectFinalInfo Info { get; }

        public string Name => string.IsNullOrWhiteSpace(Info.MasterTaskContact.StoredMasterProjectName)
            ? Info.MasterTaskContact.DisplayStyle.DisplayName
            : Info.MasterTaskContact.StoredMasterProjectName;

        public string Details => string.IsNullOrWhiteSpace(Info.MasterTaskContact.Version)
            ? Info.MasterTaskContact.DisplayStyle.DisplayName
            : $"{Info.MasterTaskContact.DisplayStyle.DisplayName}  v{Info.MasterTaskContact.Version}";

        public bool IsChecked
        {
            get => _isChecked;
            set => this.RaiseAndSetIfChanged(ref _isChecked, value);
        }
    }
}
