using System;
using System.Linq;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.SettingsScreen;
using Avalonia.Markup.Xaml;
using Studio.Core.Logics.Enums;
using Studio.Core.Logics.Models.SmartLaunch;
using Studio.Extensions;
using ButtonSetting = Studio.ViewModels.Settings.ButtonSetting;
using Control = Avalonia.Controls.Control;
using CheckBox = Avalonia.Controls.CheckBox;
using StackPanel = Avalonia.Controls.StackPanel;
using EvvivioUiKit.Controls.MessageBox;
using Avalonia.Platform.Storage;
using UI.Controls;

namespace Studio.Views.SettingsScreen;

public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
{
    #region Controls

    internal EvvivioUiKitButton TopCloseButton;
    internal ContentPresenter GoogleExtensionPresenter;
    internal ContentPresenter MozillaExtensionPresenter;
    internal ContentPresenter YandexExtensionPresenter;
    internal ContentPresenter SeleniumExtensionPresenter;
    internal ComboBox LanguageComboBox;
    internal CheckBox AutoSaveOnRadioButton;
    internal NumericUpDown AutoSaveIntegerUpDown;
    internal CheckBox AutoProjectAnalysisCheckBox;
    internal ComboBox ScriptViewVariantComboBox;
    internal ComboBox CommentsDisplayComboBox;
    internal StackPanel StringsDisplayModeStackPanel;
    internal ComboBox StringsDisplayModeComboBox;
    internal StackPanel FlowchartStepInitialWidthStackPanel;
    internal NumericUpDown FlowchartStepInitialWidthNumericUpDown;
    internal ComboBox defaultOrderSortXPathComboBox;
    internal NumericUpDown CommentsHeightIntegerUpDown;
    internal ComboBox AddNugetOnActivityUseModeComboBox;
    internal ComboBox LogModeComboBox;
    internal CheckBox LogClearingModeCheckBox;
    internal StackPanel highileOnDebugStackPanel;
    internal CheckBox highliteOnDebugCheckBox;
    internal NumericUpDown highlitingMilleconds;
    internal ComboBox CollapseStudioModeComboBox;
    internal ComboBox PauseOnScriptExceptionModeComboBox;
    internal StackPanel PauseOnScriptExceptionHandlingModePanel;
    internal ComboBox PauseOnScriptExceptionHandlingModeComboBox;
    internal StackPanel formatMasterUploadArhivePanel;
    internal ComboBox uploadMasterFormatArchiveCombobox;
    internal TextBox scriptDirectoryPathTextBox;
    internal Button selectScriptDirectoryButton;
    internal TextBox projectDirectoryPathTextBox;
    internal Button selectProjectDirectoryButton;
    internal EvvivioUiKitButton BottomCloseButton;

    #endregion

    #region Constructor

    /// <summary>
    /// Bindings are set up only while the view is active; the subscription is disposed on
    /// deactivation. Every non-null ViewModel assignment reruns InitBindings, so a replaced view
    /// model rewires all controls.
    /// </summary>
    public SettingsScreenView() => this.WhenActivated(disposables =>
    {
        // WhereNotNull matters because InitBindings dereferences ViewModel throughout and would
        // throw on a null view model.
        this.WhenAnyValue(x => x.ViewModel)
            .WhereNotNull()
            .SubscribeInMainThread(_ => InitBindings())
            .DisposeWith(disposables);
    });
    
    /// <summary>
    /// Wires controls from code rather than XAML. Several values (log clearing, highlight checkbox,
    /// highlight time, directory paths) are copied once here and are not refreshed if the view
    /// model changes them later.
    /// </summary>
    public void InitBindings()
    {
        TopCloseButton.Command = ViewModel.CancelCommand;
        LanguageComboBox.ItemsSource = ViewModel.Languages;
        LanguageComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));
        StringsDisplayModeComboBox.ItemsSource = ViewModel.StringsDisplayModes;
        StringsDisplayModeComboBox.DisplayMemberBinding = ViewModel.GetBindingFor<LocalText>(nameof(ButtonSetting.Text));
        CommentsDisplayComboBox.ItemsSource = ViewModel.CommentsDisplays;
        CommentsDisplayComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));
        CommentsHeightIntegerUpDown.Bind(ViewModel.GetBindingFor(nameof(ViewModel.CommentsHeight)));
        
        uploadMasterFormatArchiveCombobox.ItemsSource = ViewModel.UploadMasterFormatArchives;
        uploadMasterFormatArchiveCombobox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));

        defaultOrderSortXPathComboBox.ItemsSource = ViewModel.DefaultOrderSortXPathList;
        defaultOrderSortXPathComboBox.Bind(ViewModel.GetBindingFor(nameof(ViewModel.DefaultOrderSortXPath)));

        FlowchartStepInitialWidthNumericUpDown.Bind(ViewModel.GetBindingFor(nameof(ViewModel.FlowchartStepInitialWidth)));

        AddNugetOnActivityUseModeComboBox.ItemsSource = ViewModel.NuGetOnActivityUseModeButtons;
        AddNugetOnActivityUseModeComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));

        ScriptViewVariantComboBox.ItemsSource = ViewModel.ScriptViewVariantButtons;
        ScriptViewVariantComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));

        LogModeComboBox.ItemsSource = ViewModel.LogModeSettings;
        LogModeComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));
        LogClearingModeCheckBox.IsChecked = ViewModel.LogClearingMode;

        CollapseStudioModeComboBox.ItemsSource = ViewModel.CollapseStudioModeSettings;
        CollapseStudioModeComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));

        PauseOnScriptExceptionModeComboBox.ItemsSource = ViewModel.PauseOnExceptionModes;
        PauseOnScriptExceptionModeComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));

        PauseOnScriptExceptionHandlingModeComboBox.ItemsSource = ViewModel.PauseOnExceptionHandlingModes;
        PauseOnScriptExceptionHandlingModeComboBox.DisplayMemberBinding = ViewModel.GetBindingFor(nameof(ButtonSetting.Name));

        // Enabled state follows IsSelectAllowed for as long as the ViewModel stays attached. This
        // subscription is not added to the activation disposables.
        ViewModel.WhenAnyValue(vm => vm.IsSelectAllowed)
            .Subscribe(v =>
            {
                LanguageComboBox.IsEnabled = v;
                AutoSaveOnRadioButton.IsEnabled = v;
                // The auto-save interval is editable only when selection is allowed and auto-save
                // is on. AutoSaveOn is read at the moment IsSelectAllowed changes, so toggling
                // auto-save alone does not update this.
                AutoSaveIntegerUpDown.IsEnabled = v is true && ViewModel.AutoSaveOn;
                ScriptViewVariantComboBox.IsEnabled = v;
                CommentsDisplayComboBox.IsEnabled = v;
                CommentsHeightIntegerUpDown.IsEnabled = v;
                defaultOrderSortXPathComboBox.IsEnabled = v;
                AddNugetOnActivityUseModeComboBox.IsEnabled = v;
                LogModeComboBox.IsEnabled = v;
                LogClearingModeCheckBox.IsEnabled = v;
                StringsDisplayModeComboBox.IsEnabled = v;
                CollapseStudioModeComboBox.IsEnabled = v;
                highliteOnDebugCheckBox.IsEnabled = v;
                highlitingMilleconds.IsEnabled = v is true;
                PauseOnScriptExceptionModeComboBox.IsEnabled = v;
                PauseOnScriptExceptionHandlingModeComboBox.IsEnabled = v;
            });

        // With no archive formats available, the whole upload-format panel is hidden rather than
        // showing an empty combo box.
        if (!ViewModel.UploadMasterFormatArchives.Any())
        {
            formatMasterUploadArhivePanel.IsVisible = false;
        }

        // Hidden for the same reason when there are no string display modes.
        if (!ViewModel.StringsDisplayModes.Any())
        {
            StringsDisplayModeStackPanel.IsVisible = false;
        }

        // Step width and debug highlighting apply only to the flowchart view, so both panels are
        // hidden for other script views. Visibility is decided once per InitBindings call and does
        // not follow later changes of the script view variant.
        FlowchartStepInitialWidthStackPanel.IsVisible
            = ViewModel.GetScriptViewVariant() is ScriptViewVariant.Flowchart;

        highileOnDebugStackPanel.IsVisible = ViewModel.GetScriptViewVariant() is ScriptViewVariant.Flowchart;
        // The handling-mode panel depends on the pause modes list. When PauseOnExceptionModes is
        // empty there is nothing to refine, so the handling options are hidden.
        if (!ViewModel.PauseOnExceptionModes.Any())
        {
            PauseOnScriptExceptionHandlingModePanel.IsVisible = false;
        }

        highliteOnDebugCheckBox.IsChecked = ViewModel.GetHighlightOnDebug();

        highlitingMilleconds.Value = ViewModel.GetHighlightTime();

        scriptDirectoryPathTextBox.Text = ViewModel.ScriptDirectoryPath;
        projectDirectoryPathTextBox.Text = ViewModel.ProjectDirectoryPath;
        BottomCloseButton.Command = ViewModel.CancelCommand;
    }

    #endregion

    #region Methods

    /// <summary>
    /// XAML is loaded here, after base initialisation. The control fields above are read in
    /// InitBindings, so this load has to happen before a ViewModel arrives and bindings run.
    /// </summary>
    protected override async void OnInitialized()
    {
        base.OnInitialized();
        AvaloniaXamlLoader.Load(this);
    }

    #endregion

}
