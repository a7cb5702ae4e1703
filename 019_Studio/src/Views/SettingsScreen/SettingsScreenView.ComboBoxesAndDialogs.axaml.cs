/*
 * Fills the settings screen's combo boxes with the display values of their enums, and handles two
 * interactions raised by the view model: picking a folder and showing a notice after the language
 * changes. The folder handler answers with the first picked folder's local path, or null. The
 * message-box handler wraps the async dialog in an observable that completes the interaction with
 * Unit once the dialog closes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using MsBox.Avalonia.Enums;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using BR.Enums;
using BR.Engine.Enums;
using Studio.Settings;
using Studio.Localization;
using Studio.ViewModels.SettingsScreen;
using ComboBox = Avalonia.Controls.ComboBox;
using TextBox = Avalonia.Controls.TextBox;
using Button = Avalonia.Controls.Button;
using UI.Controls;
using Avalonia.Controls.Presenters;

namespace Studio.Views.SettingsScreen
{
    public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
    {
        #region Initialize Combobox

        private void InitializeComboBoxes()
        {
            // Each pair ties a combo box to the enum whose display values it lists. The
            // null-forgiving marks only silence warnings, so a control that is still null would
            // throw at the assignment below.
            foreach (var (comboBox, type) in new (ComboBox, Type)[]
            {
                (LanguageComboBox!, typeof(Language)),
                (ScriptViewVariantComboBox!, typeof(ScriptViewVariant)),
                (LogModeComboBox!, typeof(StatusLog)),
                (StringsDisplayModeComboBox!, typeof(StringsDisplayMode)),
                (CollapseStudioModeComboBox!, typeof(CollapseMode)),
                (PauseOnScriptExceptionModeComboBox!, typeof(PauseOnScriptExceptionMode)),
                (PauseOnScriptExceptionHandlingModeComboBox!, typeof(PauseOnScriptExceptionHandlingMode)),
                (AddNugetOnActivityUseModeComboBox!, typeof(AddNugetOnActivityUseMode)),
                (uploadMasterFormatArchiveCombobox!, typeof(UploadMasterFormatArchive)),
                (CommentsDisplayComboBox!, typeof(CommentsDisplayMode)),
                (defaultOrderSortXPathComboBox!, typeof(DefaultOrderSortXPath))
            })
            {
                comboBox.ItemsSource = EnumHelper.GetDisplayValues(type);
            }
        }

        /// <summary>
        ///     Обработчик запроса пути к папке.
        /// </summary>
        private async Task HandleSelectDirectoryInteraction(IInteractionContext<Unit,
            string?> context)
        {
            var selectFolderOptions = new FolderPickerOpenOptions
            {
                AllowMultiple = false,
            };

            // The picker opens on the window that hosts this control.
            var folders = await this.GetWindow().StorageProvider.OpenFolderPickerAsync(selectFolderOptions);

            // A cancelled dialog gives null or an empty list, and both become null.
            // TryGetLocalPath can also return null for an item without a local path, so callers
            // must handle null.
            context.SetOutput(folders is not null 
                              && folders.Count > 0
                ? folders[0].TryGetLocalPath()
                : null);
        }
        #endregion

        #region Create DefaultExitMessageBox
        private IObservable<Unit> CreateDefaultExitMessageBoxInteraction(IInteractionContext<Unit, Unit> context)
        {
            // FromAsync starts the dialog only on subscription, and SubscribeOn creates it on the
            // UI thread. The button result is dropped and Unit is set as the output.
            return Observable.FromAsync(CreateDefaultExitMessageBoxInteractionAsync)
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(context.SetOutput);
        }

        /// <summary>
        ///     Обработчик запроса о изменении языка.
        /// </summary>
        private Task<ButtonResult> CreateDefaultExitMessageBoxInteractionAsync()
        {
            // If the window has no title, the dialog uses an empty caption. It offers a single OK
            // button.
            return MessageBoxes.ShowAsync(this.GetWindow(), Messages.MessageBox_SettingsScreen_LanguageChanged,
                this.GetWindow().Title ?? string.Empty, ButtonEnum.Ok, Icon.None);
        }

        #endregion
    }
}
