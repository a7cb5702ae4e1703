/*
 * Builds the settings screen in code, then copies each named control into its field, stopping with
 * an error if one is missing.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using UI.Controls;

namespace Studio.Views.SettingsScreen;

public partial class SettingsScreenView
{
    /// <summary>
    /// Builds the screen in code (<see cref="BuildLayout"/>; the screen has no XAML) and takes its
    /// named controls into the fields.
    /// </summary>
    private void InitializeComponent()
    {
        BuildLayout();

        var names = NameScope.GetNameScope(this)!;
        TopCloseButton = Find<EvvivioUiKitButton>(names, nameof(TopCloseButton));
        GoogleExtensionPresenter = Find<ContentPresenter>(names, nameof(GoogleExtensionPresenter));
        MozillaExtensionPresenter = Find<ContentPresenter>(names, nameof(MozillaExtensionPresenter));
        YandexExtensionPresenter = Find<ContentPresenter>(names, nameof(YandexExtensionPresenter));
        SeleniumExtensionPresenter = Find<ContentPresenter>(names, nameof(SeleniumExtensionPresenter));
        LanguageComboBox = Find<ComboBox>(names, nameof(LanguageComboBox));
        AutoSaveOnRadioButton = Find<CheckBox>(names, nameof(AutoSaveOnRadioButton));
        AutoSaveIntegerUpDown = Find<NumericUpDown>(names, nameof(AutoSaveIntegerUpDown));
        AutoProjectAnalysisCheckBox = Find<CheckBox>(names, nameof(AutoProjectAnalysisCheckBox));
        ScriptViewVariantComboBox = Find<ComboBox>(names, nameof(ScriptViewVariantComboBox));
        CommentsDisplayComboBox = Find<ComboBox>(names, nameof(CommentsDisplayComboBox));
        StringsDisplayModeStackPanel = Find<StackPanel>(names, nameof(StringsDisplayModeStackPanel));
        StringsDisplayModeComboBox = Find<ComboBox>(names, nameof(StringsDisplayModeComboBox));
        FlowchartStepInitialWidthStackPanel = Find<StackPanel>(names, nameof(FlowchartStepInitialWidthStackPanel));
        FlowchartStepInitialWidthNumericUpDown = Find<NumericUpDown>(names, nameof(FlowchartStepInitialWidthNumericUpDown));
        defaultOrderSortXPathComboBox = Find<ComboBox>(names, nameof(defaultOrderSortXPathComboBox));
        CommentsHeightIntegerUpDown = Find<NumericUpDown>(names, nameof(CommentsHeightIntegerUpDown));
        AddNugetOnActivityUseModeComboBox = Find<ComboBox>(names, nameof(AddNugetOnActivityUseModeComboBox));
        LogModeComboBox = Find<ComboBox>(names, nameof(LogModeComboBox));
        LogClearingModeCheckBox = Find<CheckBox>(names, nameof(LogClearingModeCheckBox));
        highileOnDebugStackPanel = Find<StackPanel>(names, nameof(highileOnDebugStackPanel));
        highliteOnDebugCheckBox = Find<CheckBox>(names, nameof(highliteOnDebugCheckBox));
        highlitingMilleconds = Find<NumericUpDown>(names, nameof(highlitingMilleconds));
        CollapseStudioModeComboBox = Find<ComboBox>(names, nameof(CollapseStudioModeComboBox));
        PauseOnScriptExceptionModeComboBox = Find<ComboBox>(names, nameof(PauseOnScriptExceptionModeComboBox));
        PauseOnScriptExceptionHandlingModePanel = Find<StackPanel>(names, nameof(PauseOnScriptExceptionHandlingModePanel));
        PauseOnScriptExceptionHandlingModeComboBox = Find<ComboBox>(names, nameof(PauseOnScriptExceptionHandlingModeComboBox));
        formatMasterUploadArhivePanel = Find<StackPanel>(names, nameof(formatMasterUploadArhivePanel));
        uploadMasterFormatArchiveCombobox = Find<ComboBox>(names, nameof(uploadMasterFormatArchiveCombobox));
        scriptDirectoryPathTextBox = Find<TextBox>(names, nameof(scriptDirectoryPathTextBox));
        selectScriptDirectoryButton = Find<Button>(names, nameof(selectScriptDirectoryButton));
        projectDirectoryPathTextBox = Find<TextBox>(names, nameof(projectDirectoryPathTextBox));
        selectProjectDirectoryButton = Find<Button>(names, nameof(selectProjectDirectoryButton));
        BottomCloseButton = Find<EvvivioUiKitButton>(names, nameof(BottomCloseButton));
    }

    /// <summary>
    /// Throws instead of returning null, so a renamed control fails at construction rather than
    /// later.
    /// </summary>
    private static T Find<T>(INameScope names, string name) where T : class
        => names.Find<T>(name) ?? throw new InvalidOperationException($"The settings screen has no control named {name}.");
}
