using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Runner.Core.ViewModels.Parameters;
using UiText = Runner.LocalizationUI.Resources;

namespace Runner.Views.Dialogs;

/// <summary>
/// The parameters window of a contact's project, over the shared <see cref="ParametersViewModel"/>:
/// one line per visible parameter with its value as text (read-only ones can't be changed), the
/// "open before each start" box, Reset to the defaults, and OK, which saves through
/// <see cref="ParametersViewModel.SaveCommand"/> and closes once the values were accepted.
/// </summary>
public partial class ParametersWindow : ReactiveWindow<ParametersViewModel>
{
    public ParametersWindow()
    {
        InitializeComponent();
        cancelButton.Click += (_, _) => Close();
        saveButton.Click += async (_, _) =>
        {
            if (ViewModel is { } viewModel && await viewModel.SaveCommand.Execute())
                Close();
        };

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.ContactName, v => v.contactNameText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ContactName, v => v.Title,
                name => $"{UiText.Parameters_Title}: {name}").DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.parametersList.ItemsSource).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.IsStartup, v => v.isStartupBox.IsChecked,
                isStartup => (bool?)isStartup, isChecked => isChecked == true).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.errorText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.HasError, v => v.errorText.IsVisible).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ResetCommand, v => v.resetButton).DisposeWith(disposables);
        });
    }

    public ParametersWindow(ParametersViewModel viewModel) : this()
    {
        ViewModel = viewModel;
        DataContext = viewModel;
    }
}
