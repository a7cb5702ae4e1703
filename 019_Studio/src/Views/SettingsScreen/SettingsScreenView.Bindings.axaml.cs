/*
 * Connects the settings screen's controls to its view model through ReactiveUI bindings that are
 * created each time the view activates and are disposed when it deactivates. Enum settings reach
 * combo boxes as display strings, and the selected string is parsed back into the enum. Numeric
 * up-downs trade decimals that are converted to and from int or double. One-way bindings derive
 * the enabled or visible state of dependent controls from other settings. Commands and
 * interactions link the close buttons, the directory pickers and the language-change notice to the
 * view model.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using BR.Enums;
using BR.Engine.Enums;
using Studio.Settings;
using Studio.ViewModels.SettingsScreen;

namespace Studio.Views.SettingsScreen
{
    public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
    {
        public SettingsScreenView()
        {
            // Loads the markup first, so the named controls exist before the combo boxes are
            // filled and before any binding refers to them.
            InitializeComponent();
            InitializeComboBoxes();

            // Bindings runs on each activation with a fresh CompositeDisposable, and that
            // disposable is disposed on deactivation, so bindings never outlive the view's visible
            // lifetime.
            this.WhenActivated(Bindings);
        }

        /// <summary>
        /// Every binding is added to d, so deactivation removes them all together.
        /// </summary>
        void Bindings(CompositeDisposable d)
        {
            // The view-to-model converter casts the selected item to string, so the combo box
            // items must be the enum display strings for the parse back to succeed.
            this.Bind(ViewModel, vm => vm.Language, v => v.LanguageComboBox.SelectedItem, language => language.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<Studio.Settings.Language>((string)value)!).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.StatusLog, v => v.LogModeComboBox.SelectedItem, statusLog => statusLog.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<StatusLog>((string)value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.AddNugetOnActivityUseMode, v => v.AddNugetOnActivityUseModeComboBox.SelectedItem, EnumHelper.GetDisplayValue, value => EnumHelper.ConvertFromDisplayValue<Studio.Settings.AddNugetOnActivityUseMode>((string)value)).DisposeWith(d);
            // The radio button's nullable IsChecked is bound straight to the boolean setting.
            this.Bind(ViewModel, vm => vm.EnableAutoSave, v => v.AutoSaveOnRadioButton.IsChecked).DisposeWith(d);
            // The interval box can be edited only while autosave is on.
            this.OneWayBind(ViewModel, vm => vm.EnableAutoSave, v => v.AutoSaveIntegerUpDown.IsEnabled).DisposeWith(d);
            // Value is a nullable decimal passed to Convert.ToInt32 as object, so a cleared box
            // gives 0, and fractions round to the nearest even number, for example 2.5 becomes 2.
            this.Bind(ViewModel, vm => vm.AutoSaveIntervalSeconds, v => v.AutoSaveIntegerUpDown.Value, interval => Convert.ToDecimal(interval), value => Convert.ToInt32(value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.EnableAutoProjectAnalysis, v => v.AutoProjectAnalysisCheckBox.IsChecked).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.ScriptViewVariant, v => v.ScriptViewVariantComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<Studio.Settings.ScriptViewVariant>((string)value)).DisposeWith(d);
            // The strings display mode panel is shown only for View3.
            this.OneWayBind(ViewModel, vm => vm.ScriptViewVariant, v => v.StringsDisplayModeStackPanel.IsVisible, mode => mode.Equals(Studio.Settings.ScriptViewVariant.View3)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.DefaultOrderSortXPath, v => v.defaultOrderSortXPathComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<DefaultOrderSortXPath>((string)value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.StringsDisplayMode, v => v.StringsDisplayModeComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<StringsDisplayMode>((string)value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.CollapseMode, v => v.CollapseStudioModeComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<CollapseMode>((string)value)).DisposeWith(d);
            // A ticked check box maps to TurnOn and an unticked one to TurnOff, and only TurnOn
            // shows as ticked.
            this.Bind(ViewModel, vm => vm.LogClearingMode, v => v.LogClearingModeCheckBox.IsChecked,
                enabled => enabled == LogClearingMode.TurnOn,
                isChecked => (bool)isChecked ? LogClearingMode.TurnOn : LogClearingMode.TurnOff).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.PauseOnScriptException, v => v.PauseOnScriptExceptionModeComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<PauseOnScriptExceptionMode>((string)value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.PauseOnScriptExceptionHandlingMode, v => v.PauseOnScriptExceptionHandlingModeComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<PauseOnScriptExceptionHandlingMode>((string)value)).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.PauseOnScriptException, v => v.PauseOnScriptExceptionHandlingModeComboBox.IsEnabled, mode => mode != PauseOnScriptExceptionMode.ToDoOnException).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.UploadMasterFormatArchive, v => v.uploadMasterFormatArchiveCombobox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<UploadMasterFormatArchive>((string)value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.EnableHighliteOnDebug, v => v.highliteOnDebugCheckBox.IsChecked).DisposeWith(d);
            // The highlight duration box can be edited only while highlighting on debug is
            // enabled.
            this.OneWayBind(ViewModel, vm => vm.EnableHighliteOnDebug, v => v.highlitingMilleconds.IsEnabled).DisposeWith(d);
            // Uses the same decimal-to-int conversion as the autosave interval, so a cleared box
            // also gives 0 here.
            this.Bind(ViewModel, vm => vm.HighlitingMilleconds, v => v.highlitingMilleconds.Value, vmValue => Convert.ToDecimal(vmValue), value => Convert.ToInt32(value)).DisposeWith(d);
            // Each presenter's content is the matching browser extension view model.
            this.OneWayBind(ViewModel, vm => vm.GoogleChromeExtensionVM, v => v.GoogleExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.MozillaFirefoxExtensionVM, v => v.MozillaExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.YandexBrowserExtensionVM, v => v.YandexExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumExtensionVM, v => v.SeleniumExtensionPresenter.Content).DisposeWith(d);

            this.Bind(ViewModel, vm => vm.CommentsDisplayMode, v => v.CommentsDisplayComboBox.SelectedItem, e => e.GetDisplayValue(), value => EnumHelper.ConvertFromDisplayValue<CommentsDisplayMode>((string)value)).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.CommentsHeight, v => v.CommentsHeightIntegerUpDown.Value, interval => Convert.ToDecimal(interval), value => Convert.ToInt32(value)).DisposeWith(d);
            // Comment height is editable only in the New comments display mode, and not while
            // constant names are preferred; each binding checks both.
            this.OneWayBind(ViewModel, vm => vm.CommentsDisplayMode, v => v.CommentsHeightIntegerUpDown.IsEnabled, mode => mode == CommentsDisplayMode.New && ViewModel!.StringsDisplayMode != StringsDisplayMode.ConstantNamePreferred).DisposeWith(d);
            // Both settings drive the same IsEnabled, so changing either one recomputes it. For
            // example, with CommentsDisplayMode set to New, switching StringsDisplayMode to
            // ConstantNamePreferred makes this binding return false.
            this.OneWayBind(ViewModel, vm => vm.StringsDisplayMode, v => v.CommentsHeightIntegerUpDown.IsEnabled, mode => mode != StringsDisplayMode.ConstantNamePreferred && ViewModel!.CommentsDisplayMode == CommentsDisplayMode.New).DisposeWith(d);
            // The comments display mode is locked while constant names are preferred.
            this.OneWayBind(ViewModel, vm => vm.StringsDisplayMode, v => v.CommentsDisplayComboBox.IsEnabled, mode => mode != StringsDisplayMode.ConstantNamePreferred).DisposeWith(d);

            // The initial step width settings are shown only for View5.
            this.OneWayBind(ViewModel, vm => vm.ScriptViewVariant, v => v.FlowchartStepInitialWidthStackPanel.IsVisible, mode => mode == Studio.Settings.ScriptViewVariant.View5).DisposeWith(d);

            // The view model stores this width as a double, unlike the other integer values.
            this.Bind(ViewModel, vm => vm.FlowchartStepInitialWidth, v => v.FlowchartStepInitialWidthNumericUpDown.Value, vmValue => Convert.ToDecimal(vmValue), vValue => Convert.ToDouble(vValue)).DisposeWith(d);
            // Both close buttons run the same command.
            this.BindCommand(ViewModel, vm => vm.ReturnToPreviousScreen, v => v.TopCloseButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ReturnToPreviousScreen, v => v.BottomCloseButton).DisposeWith(d);
            // Each interaction raised by the view model is answered by its handler method here,
            // which supplies the interaction's result.
            this.BindInteraction(ViewModel, vm => vm.NotifyAboutLanguageChanges, CreateDefaultExitMessageBoxInteraction).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowSelectDirectoryDialogInteraction, HandleSelectDirectoryInteraction).DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.SelectScriptDirectoryCommand, v => v.selectScriptDirectoryButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SelectProjectDirectoryCommand, v => v.selectProjectDirectoryButton).DisposeWith(d);

            // Keeps each path text box and its view model path in sync in both directions.
            this.Bind(ViewModel, vm => vm.ScriptDefaultDirectoryPath, v => v.scriptDirectoryPathTextBox.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.ProjectDefaultDirectoryPath, v => v.projectDirectoryPathTextBox.Text).DisposeWith(d);
        }
    }
}
