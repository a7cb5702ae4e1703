/*
 * Shows the activation dialog and binds its UID box and four buttons to an ActivationViewModel
 * while the window is active. The window closes with false when the demo button is clicked, or
 * with true each time ActivateCommand emits a value. It also answers the view model's file-dialog
 * interaction with a single-file picker and returns the chosen file's local path.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Studio;

[SingleInstanceView]
public partial class ActivationWindow : ReactiveWindow<ActivationViewModel>
{
    public ActivationWindow()
    {
        this.InitializeComponent();
        // Every binding and subscription is added to d, so all are disposed when the window
        // deactivates.
        this.WhenActivated(d =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.UID, v => v.UidTextBox.Text)
                .DisposeWith(d);

            this.BindCommand(this.ViewModel, vm => vm.CopyUidCommand, v => v.CopyUidButton)
                .DisposeWith(d);

            this.BindCommand(this.ViewModel, vm => vm.ChooseFileCommand, v => v.ChooseFileButton)
                .DisposeWith(d);

            this.BindCommand(this.ViewModel, vm => vm.OpenKnowledgeBaseCommand, v => v.OpenKnowledgeBaseButton)
                .DisposeWith(d);

            this.BindCommand(this.ViewModel, vm => vm.ActivateCommand, v => v.ActivateButton)
                .DisposeWith(d);

            // The demo button bypasses the view model and maps its click straight to the false
            // result.
            var demoButtonClicked = DemoButton.GetObservable(Button.ClickEvent)
                .Select(_ => false);

            // The window closes with true once the click's ActivateCommand has loaded the file:
            // closing on the click itself would unbind the command before the button runs it.
            var activateButtonClicked = this.ViewModel!.ActivateCommand
                .Select(_ => true);

            var buttonClicked = Observable.Merge(
                demoButtonClicked,
                activateButtonClicked);

            // Whichever source emits first passes its boolean to Close as the window's dialog
            // result.
            buttonClicked.Subscribe(result => Close(result))
                .DisposeWith(d);

            this.BindInteraction(this.ViewModel, vm => vm.ShowFileDialogInteraction, async context =>
            {
                var openFileDialogOptions = new Avalonia.Platform.Storage.FilePickerOpenOptions()
                {
                    AllowMultiple = false,
                    FileTypeFilter = FileDialogHelper.ParseFilters(UIElements.ActivationWindow_Dialog_Filter)
                };

                var filePaths = await this.StorageProvider.OpenFilePickerAsync(openFileDialogOptions);
                // A cancelled picker returns no items, and an item with no local path gives null,
                // so the output is null in both cases.
                var filePath = filePaths.FirstOrDefault()?.TryGetLocalPath();

                context.SetOutput(filePath);
            })
            .DisposeWith(d);
        });
    }
}
