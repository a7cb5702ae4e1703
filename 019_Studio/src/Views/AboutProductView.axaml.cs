/*
 * This is the code-behind for a product information view. It shows the version, ID and license
 * text from AboutProductViewModel, wires buttons to the view model's commands, and answers the
 * view model's interactions with dialogs. Every binding and handler is created inside
 * WhenActivated and added to the activation disposable, so they exist only while the view is
 * active. The view model drives the flow: it raises an interaction, the matching handler shows a
 * window, message box or file picker, and SetOutput sends the user's answer back.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Avalonia.Interactivity;
using Avalonia.Input;
using Studio.ViewModels;
using UI.Controls;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Studio.Interactions;
using Studio.Localization;
using Studio.Assistive;

namespace Studio.Views
{
    public partial class AboutProductView : ReactiveUserControl<AboutProductViewModel>
    {
        #region User Events

        /// <summary>
        /// Shows ActivationWindow as a modal dialog over the owning window, using the interaction
        /// input as its view model, and returns the dialog's bool result as the interaction output.
        /// </summary>
        private async Task HandleShowActivationDialog(IInteractionContext<ActivationViewModel, bool> context)
        {
            var success = await new ActivationWindow
            {
                ViewModel = context.Input
            }.ShowDialog<bool>(this.GetWindow());

            context.SetOutput(success);
        }

        private async Task HandleConfirmLicenseDeletion(IInteractionContext<Unit, bool> context)
        {
            var result = await MessageBoxes.ShowAsync(
                this.GetWindow(),
                Messages.MessageBox_AboutWindow_DeleteLicense_Message,
                Messages.MessageBox_AboutWindow_DeleteLicense_Caption,
                MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                MsBox.Avalonia.Enums.Icon.None
                );

            // Only an explicit Yes counts as confirmation; No gives false.
            context.SetOutput(result == MsBox.Avalonia.Enums.ButtonResult.Yes);
        }

        private async Task HandleShowDeletionResult(IInteractionContext<(bool Success, string Message), Unit> context)
        {
            var (success, message) = context.Input;
            if (success)
            {
                await MessageBoxes.ShowAsync(
                    this.GetWindow(),
                    Messages.MessageBox_AboutWindow_DeleteLicenseSuccess_Message,
                    Messages.MessageBox_AboutWindow_DeleteLicenseSuccess_Caption
                    );
            }
            else
            {
                // On failure, the message from the view model is appended directly after the
                // localized error prefix.
                await MessageBoxes.ShowErrorAsync(
                    this.GetWindow(),
                    Messages.MessageBox_AboutWindow_DeleteLicenseError_Error + message,
                    Messages.MessageBox_AboutWindow_DeleteLicenseError_Caption
                    );
            }

            // Setting the Unit output completes the interaction so the view model's awaiting call
            // can continue.
            context.SetOutput(Unit.Default);
        }

        /// <summary>
        /// Splits the suggested path into the picker's start folder, file name and extension; for
        /// example "C:\logs\app.zip" gives folder "C:\logs", name "app.zip" and extension ".zip".
        /// If there is no TopLevel or the picker returns nothing, result stays empty and the view
        /// model receives an empty string.
        /// </summary>
        private async Task<IObservable<Unit>> ShowSaveFileDialog(IInteractionContext<string, string> interaction)
        {
            var currentPath = interaction.Input; // obtains path from ViewModel via interaction model
            var topLevel = this.VisualRoot as TopLevel;
            string result = string.Empty;
            if (topLevel is not null)
            {
                var folderPath = System.IO.Path.GetDirectoryName(currentPath);

                // The directory part is resolved to a storage folder so the picker can open there.
                var suggestedStartFolder = await topLevel.StorageProvider.TryGetFolderFromPathAsync(folderPath);
                var suggestedFileName = System.IO.Path.GetFileName(currentPath);
                var fileExtension = System.IO.Path.GetExtension(currentPath);

                var options = new FilePickerSaveOptions
                {
                    SuggestedStartLocation = suggestedStartFolder,
                    SuggestedFileName = suggestedFileName,
                    DefaultExtension = fileExtension
                };

                var fileResult = await topLevel.StorageProvider.SaveFilePickerAsync(options);

                if (fileResult is not null && fileResult.Path is not null)
                {
                    // LocalPath turns the picked file's URI into a file-system path for the view
                    // model.
                    result = fileResult.Path.LocalPath;
                }
            }

            // The output is set in an observable scheduled on RxApp.MainThreadScheduler rather
            // than set directly here.
            return Observable.Start(() =>
            {
                // complete interaction from UI thread and send user selected path to ViewModel
                interaction.SetOutput(result);
            }, RxApp.MainThreadScheduler);
        }

        #endregion

        public AboutProductView()
        {
            InitializeComponent();

            // Everything added to d is disposed when the view deactivates, so bindings and
            // handlers do not outlive the view.
            this.WhenActivated((d) =>
            {
                this
                .OneWayBind(ViewModel, vm => vm.ProductVersion, v => v.VersionContentTextBlock.Text)
                .DisposeWith(d);

                this
                .OneWayBind(ViewModel, vm => vm.Guid, v => v.IDContentTextBlock.Text)
                .DisposeWith(d);

                this
                .OneWayBind(ViewModel, vm => vm.LicenseInfo, v => v.LicenseContentTextBlock.Text, licenseInfo =>
                { 
                    // Any status other than Success shows the demo-mode label. Success shows the
                    // verified label followed by the entity's StopDate as a short date.
                    if (licenseInfo.Status != QLicense.LicenseStatus.Success)
                        return UIElements.AboutWindow_LicenseContentLabel_DemoMode;

                    return UIElements.AboutWindow_LicenseContentLabel_VerifiedMode + licenseInfo.Entity.StopDate.ToShortDateString(); 
                }
                )
                .DisposeWith(d);

                this
                .OneWayBind(ViewModel, vm => vm.LicenseInfo, v => v.LicenseTypeTextBlock.Text, licenseInfo =>
                    {
                        // The license type appears in parentheses, and is blank when there is no
                        // entity or the type is None.
                        return licenseInfo.Entity is null || licenseInfo.Entity.LicenseType == QLicense.LicenseTypes.None ? string.Empty : $"({licenseInfo.Entity.LicenseType})"; 
                    }
                    )
                .DisposeWith(d);

                this
                .BindCommand(ViewModel, vm => vm.CopyGuid, v => v.CopyIdButton)
                .DisposeWith(d);

                this
                .BindCommand(ViewModel, vm => vm.AddLicense, v => v.LicenseAddButton)
                .DisposeWith(d);

                // The add and delete buttons are shown or hidden by CanAddLicense and
                // CanDeleteLicense, not only enabled or disabled by their commands.
                this
                .OneWayBind(ViewModel, vm => vm.CanAddLicense, v => v.LicenseAddButton.IsVisible)
                .DisposeWith(d);

                this
                .BindCommand(ViewModel, vm => vm.DeleteLicense, v => v.LicenseDeleteButton)
                .DisposeWith(d);

                this
                .OneWayBind(ViewModel, vm => vm.CanDeleteLicense, v => v.LicenseDeleteButton.IsVisible)
                .DisposeWith(d);

                // This handler is registered on the shared DialogInteractions object instead of
                // the view model, so it answers that interaction from any caller while this view
                // is active.
                DialogInteractions.ShowActivationDialog.RegisterHandler(HandleShowActivationDialog).DisposeWith(d);

                this.BindInteraction(ViewModel, vm => vm.ConfirmLicenseDeletion, HandleConfirmLicenseDeletion).DisposeWith(d);

                this.BindInteraction(ViewModel, vm => vm.ShowDeletionResult, HandleShowDeletionResult).DisposeWith(d);

                this
                 .BindCommand(ViewModel, vm => vm.UnloadingLogsCommand, v => v.UnloadingLogsButton)
                 .DisposeWith(d);

                this.BindInteraction(ViewModel, vm => vm.ShowSaveFileDialogInteraction, ShowSaveFileDialog)
               .DisposeWith(d);

                // The busy indicator stays on while UnloadingLogsCommand is executing.
                this.WhenAnyObservable(v => v.ViewModel.UnloadingLogsCommand.IsExecuting)
                .BindTo(this, v => v.busyIndicator.IsBusy)
                .DisposeWith(d);

                // A pointer release on the instructions text is marked handled and opens the
                // activation instructions page.
                OpenInstructionsTextBlock
                 .GetObservable(InputElement.PointerReleasedEvent)
                 .Do(e => e.Handled = true)
                 .Subscribe(_ => KnowledgeBaseManager.OpenActivationInstructionsPage())
                 .DisposeWith(d);

                this
                .BindCommand(ViewModel, vm => vm.CloseViewCommand, v => v.CloseBtn)
                .DisposeWith(d);

            });
        }
    }
}
