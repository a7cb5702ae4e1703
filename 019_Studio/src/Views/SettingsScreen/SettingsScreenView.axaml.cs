/*
 * Declares part of a ReactiveUI user control for the settings screen, typed to
 * SettingsScreenViewModel, holding internal references to its controls: two close buttons, four
 * extension content presenters, combo boxes, check boxes, numeric inputs, grouping stack panels,
 * and directory path text boxes with their selection buttons. The fields are internal, so other
 * code in the same assembly can reach them, and each stays null until something assigns it.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.SettingsScreen;
using Avalonia.Markup.Xaml;
using Studio.Extensions;
using Control = Avalonia.Controls.Control;
using CheckBox = Avalonia.Controls.CheckBox;
using StackPanel = Avalonia.Controls.StackPanel;
using Avalonia.Platform.Storage;
using UI.Controls;

namespace Studio.Views.SettingsScreen;

public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
{
    #region Controls

    /// <summary>
    /// The top and bottom close buttons use the EvvivioUiKitButton type rather than a standard
    /// Avalonia Button.
    /// </summary>
    internal EvvivioUiKitButton TopCloseButton;
    internal ContentPresenter GoogleExtensionPresenter;
    internal ContentPresenter MozillaExtensionPresenter;
    internal ContentPresenter YandexExtensionPresenter;
    internal ContentPresenter SeleniumExtensionPresenter;
    internal ComboBox LanguageComboBox;
    /// <summary>
    /// Typed as CheckBox, so its state is a nullable bool IsChecked rather than a radio group
    /// selection.
    /// </summary>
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
    /// <summary>
    /// The script and project directories each pair a path TextBox with its own Button, kept as
    /// separate fields.
    /// </summary>
    internal TextBox scriptDirectoryPathTextBox;
    internal Button selectScriptDirectoryButton;
    internal TextBox projectDirectoryPathTextBox;
    internal Button selectProjectDirectoryButton;
    internal EvvivioUiKitButton BottomCloseButton;

    #endregion

}
