/*
 * Builds the whole settings screen in code: a three-row root grid holds a fixed header, a
 * scrolling two-column settings grid and a footer. BuildLayout creates each control and places it
 * with AddToGrid. Controls that must be found later get a name in one shared NameScope through
 * Named. Themes and brushes come from SetStaticResource, which resolves a resource key once
 * through FindStaticResource. Small factory helpers produce the repeated shapes: section headers,
 * field labels, inline text, themed combo boxes, extension presenters and path text boxes. The
 * scope is attached to the view and completed only at the end of BuildLayout.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.SettingsScreen;
using UI.Controls;

namespace Studio.Views.SettingsScreen;

/// <summary>
///     Представление окна настроек
/// </summary>
public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
{
    /// <summary>
    /// Resource keys used by several controls. Each is resolved through FindStaticResource, so a
    /// key found in neither this view nor the application makes BuildLayout throw
    /// KeyNotFoundException.
    /// </summary>
    private const string MainForegroundKey = "WelcomeScreen.ForegroundMainBrush";
    private const string SecondaryForegroundKey = "WelcomeScreen.ForegroundSecondaryBrush";
    private const string ComboBoxThemeKey = "EvvivioUiKitComboBoxTheme";
    private const string CheckBoxThemeKey = "EvvivioUiKitCheckBoxTheme";
    private const string NumericUpDownThemeKey = "SettingsNumericUpDownTheme";

    /// <summary>
    /// Creates the visual tree and assigns it to Content, working top to bottom in the order of the
    /// final layout. The class styles and deferred templates come first because controls built
    /// later look them up by key.
    /// </summary>
    private void BuildLayout()
    {
        // Collects every named control created below. It is attached to this view only after all
        // registrations are done.
        var nameScope = new NameScope();

        // The settings grid splits this fixed width into two equal columns after its side margins,
        // e.g. 1522 − 80 − 60 = 1382, about 691 per column before any scroll bar takes space.
        Width = 1522d;

        // Nested styles for TextBlocks carrying class major (section headers) or minor (field
        // labels). Both align left and top; they differ in brush and in top margin, 48 vs 20, so
        // sections sit further apart than fields. The brushes are resolved now, so a missing key
        // throws here.
        var textBlockStyle = new Style(x => x.OfType<TextBlock>());
        textBlockStyle.Children.Add(new Style(x => x.Nesting().Class("major"))
        {
            Setters =
            {
                new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(VerticalAlignmentProperty, VerticalAlignment.Top),
                new Setter(TextBlock.ForegroundProperty, FindStaticResource(MainForegroundKey)),
                new Setter(MarginProperty, new Thickness(0d, 48d, 0d, 0d))
            }
        });
        textBlockStyle.Children.Add(new Style(x => x.Nesting().Class("minor"))
        {
            Setters =
            {
                new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(VerticalAlignmentProperty, VerticalAlignment.Top),
                new Setter(TextBlock.ForegroundProperty, FindStaticResource(SecondaryForegroundKey)),
                new Setter(MarginProperty, new Thickness(0d, 20d, 0d, 0d))
            }
        });
        // The styles and the deferred template entries that follow must exist before the controls
        // below are built. SetStaticResource searches this view's Resources first, and AddDeferred
        // runs its factory only when a key such as LanguageItemTemplate is first looked up.
        Styles.Add(textBlockStyle);

        ((ResourceDictionary)Resources).AddDeferred("LanguageIconTemplateSelector", _ => CreateLanguageIconTemplateSelector());
        ((ResourceDictionary)Resources).AddDeferred("LanguageItemTemplate", _ => CreateLanguageItemTemplate());
        ((ResourceDictionary)Resources).AddDeferred("ExtensionDataTemplate", _ => CreateExtensionTemplate());
        ((ResourceDictionary)Resources).AddDeferred("SeleniumExtensionDataTemplate", _ => CreateSeleniumExtensionProviderTemplate());

        // The header and footer rows size to their content while the star middle row takes the
        // remaining height, so only the settings area scrolls.
        var rootGrid = new Grid();
        Content = rootGrid;
        SetStaticResource(rootGrid, Panel.BackgroundProperty, "SettingsScreen.BackgroundBrush");
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1d, GridUnitType.Star)));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // Header
        var headerGrid = new Grid();
        rootGrid.Children.Add(headerGrid);
        Grid.SetRow(headerGrid, 0);

        // Divider under the header, drawn as a 1-pixel bottom border. It is inset 80 on each side
        // to line up with the title's left margin and the close button's right margin.
        var headerBorder = new Border
        {
            Margin = new Thickness(80d, 0d, 80d, 0d),
            BorderThickness = new Thickness(0d, 0d, 0d, 1d)
        };
        SetStaticResource(headerBorder, Border.BorderBrushProperty, "WelcomeScreen.DividerPrimary");
        headerGrid.Children.Add(headerBorder);

        // The title and the close button share the header grid's single cell; left and right
        // alignment keep them apart.
        var titleTextBlock = new TextBlock
        {
            Margin = new Thickness(80d, 36d, 0d, 36d),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Classes = { "size-20" },
            Text = UIElements.MainWindow_Settings
        };
        SetStaticResource(titleTextBlock, TextBlock.ForegroundProperty, MainForegroundKey);
        headerGrid.Children.Add(titleTextBlock);

        var topCloseButton = Named(nameScope, "TopCloseButton", new EvvivioUiKitButton());
        topCloseButton.Margin = new Thickness(0d, 32d, 80d, 32d);
        topCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
        topCloseButton.VerticalAlignment = VerticalAlignment.Center;
        topCloseButton.Classes.Add("clickable-icon");
        topCloseButton.Classes.Add("size-40");
        topCloseButton.PathIconClasses = "icon close";
        headerGrid.Children.Add(topCloseButton);

        // Settings
        var scrollViewer = new ScrollViewer();
        rootGrid.Children.Add(scrollViewer);
        Grid.SetRow(scrollViewer, 1);

        // 25 auto rows, indexes 0–24, one for each header, label or field placed below. Adding a
        // setting means raising this count and shifting later row indexes. The two default column
        // definitions get equal star widths.
        var settingsGrid = new Grid { Margin = new Thickness(80d, 0d, 60d, 20d) };
        scrollViewer.Content = settingsGrid;
        for (var i = 0; i < 25; i++)
            settingsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        settingsGrid.ColumnDefinitions.Add(new ColumnDefinition());
        settingsGrid.ColumnDefinitions.Add(new ColumnDefinition());

        // Extensions
        AddToGrid(settingsGrid, CreateSectionHeader(UIElements.SettingsScreen_ExtensionsLabel), 0);

        // Spans both columns so the four presenters wrap onto a new line when they don't fit
        // across. Three share ExtensionDataTemplate and the last uses its own template key.
        var extensionsPanel = new WrapPanel { Margin = new Thickness(0d) };
        AddToGrid(settingsGrid, extensionsPanel, 1, columnSpan: 2);
        extensionsPanel.Children.Add(CreateExtensionPresenter(nameScope, "GoogleExtensionPresenter", "ExtensionDataTemplate"));
        extensionsPanel.Children.Add(CreateExtensionPresenter(nameScope, "MozillaExtensionPresenter", "ExtensionDataTemplate"));
        extensionsPanel.Children.Add(CreateExtensionPresenter(nameScope, "YandexExtensionPresenter", "ExtensionDataTemplate"));
        extensionsPanel.Children.Add(CreateExtensionPresenter(nameScope, "SeleniumExtensionPresenter", "SeleniumExtensionDataTemplate"));

        // General settings
        AddToGrid(settingsGrid, CreateSectionHeader(UIElements.SettingsScreen_GeneralSettingsSection), 2);
        // The language label and combo box take column 0, rows 3 and 4. The panel created next
        // fills column 1 beside them across the same two rows.
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_LanguageLabel), 3);

        var languageComboBox = Named(nameScope, "LanguageComboBox", new ComboBox());
        AddToGrid(settingsGrid, languageComboBox, 4);
        SetStaticResource(languageComboBox, ItemsControl.ItemTemplateProperty, "LanguageItemTemplate");
        SetStaticResource(languageComboBox, StyledElement.ThemeProperty, ComboBoxThemeKey);

        var generalRightPanel = new StackPanel();
        // Worked example: row 3, column 1, rowSpan 2 places the panel at column 1 spanning rows
        // 3–4. Column 0 stays free for the language controls.
        AddToGrid(settingsGrid, generalRightPanel, 3, column: 1, rowSpan: 2);

        var autoSavePanel = new StackPanel
        {
            Margin = new Thickness(0d, 20d, 0d, 0d),
            Orientation = Orientation.Horizontal
        };
        generalRightPanel.Children.Add(autoSavePanel);

        // The check box, leading text, number box and seconds text are laid out left to right, so
        // they read as one sentence.
        var autoSaveCheckBox = Named(nameScope, "AutoSaveOnRadioButton", new CheckBox());
        autoSaveCheckBox.VerticalAlignment = VerticalAlignment.Center;
        autoSaveCheckBox.Content = UIElements.SettingsScreen_AutoSaveLabel;
        SetStaticResource(autoSaveCheckBox, StyledElement.ThemeProperty, CheckBoxThemeKey);
        autoSavePanel.Children.Add(autoSaveCheckBox);

        autoSavePanel.Children.Add(CreateInlineText(UIElements.SettingsScreen_AutoSaveOnRadioButton, true));

        // Accepts 5 to 60 with the default increment. FormatString "#" shows whole numbers, and
        // NumberStyles.Integer rejects typed input with a decimal point such as "12.5".
        var autoSaveNumericUpDown = Named(nameScope, "AutoSaveIntegerUpDown", new NumericUpDown());
        autoSaveNumericUpDown.Width = 50d;
        autoSaveNumericUpDown.Margin = new Thickness(5d, 0d, 5d, 0d);
        autoSaveNumericUpDown.FormatString = "#";
        autoSaveNumericUpDown.Maximum = 60m;
        autoSaveNumericUpDown.Minimum = 5m;
        autoSaveNumericUpDown.ParsingNumberStyle = NumberStyles.Integer;
        SetStaticResource(autoSaveNumericUpDown, StyledElement.ThemeProperty, NumericUpDownThemeKey);
        autoSavePanel.Children.Add(autoSaveNumericUpDown);

        autoSavePanel.Children.Add(CreateInlineText(UIElements.SettingsScreen_AutoSaveStackPanel_SecondsTextBlock, true));

        var autoProjectAnalysisCheckBox = Named(nameScope, "AutoProjectAnalysisCheckBox", new CheckBox());
        autoProjectAnalysisCheckBox.Margin = new Thickness(0d, 24d, 0d, 0d);
        autoProjectAnalysisCheckBox.Content = UIElements.SettingsScreen_EnableAutoProjectAnalysis;
        SetStaticResource(autoProjectAnalysisCheckBox, StyledElement.ThemeProperty, CheckBoxThemeKey);
        generalRightPanel.Children.Add(autoProjectAnalysisCheckBox);

        // Display format
        AddToGrid(settingsGrid, CreateSectionHeader(UIElements.SettingsScreen_DisplayFormatSettingsSection), 5, columnSpan: 2);
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_ScriptViewLabel), 6);
        AddToGrid(settingsGrid, CreateThemedComboBox(nameScope, "ScriptViewVariantComboBox"), 7);
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_CommentsDisplay_Title), 8);
        AddToGrid(settingsGrid, CreateThemedComboBox(nameScope, "CommentsDisplayComboBox"), 9);

        // This panel and the flowchart width panel below are both placed in column 1 across rows
        // 6–7, so they occupy the same cell.
        var stringsDisplayModePanel = Named(nameScope, "StringsDisplayModeStackPanel", new StackPanel());
        AddToGrid(settingsGrid, stringsDisplayModePanel, 6, column: 1, rowSpan: 2);
        stringsDisplayModePanel.Children.Add(CreateFieldLabel(UIElements.SettingsScreen_StringsDisplayModeLabel));
        stringsDisplayModePanel.Children.Add(CreateThemedComboBox(nameScope, "StringsDisplayModeComboBox"));

        var flowchartWidthPanel = Named(nameScope, "FlowchartStepInitialWidthStackPanel", new StackPanel());
        AddToGrid(settingsGrid, flowchartWidthPanel, 6, column: 1, rowSpan: 2);
        flowchartWidthPanel.Children.Add(CreateFieldLabel(UIElements.SettingsScreen_FlowchartStepInitialWidthLabel));

        var flowchartWidthNumericUpDown = Named(nameScope, "FlowchartStepInitialWidthNumericUpDown", new NumericUpDown());
        flowchartWidthNumericUpDown.Width = 100d;
        flowchartWidthNumericUpDown.Margin = new Thickness(0d, 4d, 0d, 0d);
        flowchartWidthNumericUpDown.HorizontalAlignment = HorizontalAlignment.Left;
        flowchartWidthNumericUpDown.VerticalAlignment = VerticalAlignment.Top;
        flowchartWidthNumericUpDown.Increment = 10m;
        // The limits are set through bindings whose source is a constant double, not by direct
        // assignment. The range is 200 to 1000 in steps of 10, e.g. 200 → 210, which takes 80
        // steps to reach 1000.
        flowchartWidthNumericUpDown.Bind(NumericUpDown.MaximumProperty, new Binding { Source = 1000d });
        flowchartWidthNumericUpDown.Bind(NumericUpDown.MinimumProperty, new Binding { Source = 200d });
        flowchartWidthNumericUpDown.ParsingNumberStyle = NumberStyles.Integer;
        SetStaticResource(flowchartWidthNumericUpDown, StyledElement.ThemeProperty, NumericUpDownThemeKey);
        flowchartWidthPanel.Children.Add(flowchartWidthNumericUpDown);

        var xPathSortPanel = new StackPanel();
        AddToGrid(settingsGrid, xPathSortPanel, 8, column: 1, rowSpan: 2);
        xPathSortPanel.Children.Add(CreateFieldLabel(UIElements.SettingsScreen_OrderDefaultXPathSortLabel));
        xPathSortPanel.Children.Add(CreateThemedComboBox(nameScope, "defaultOrderSortXPathComboBox"));

        // The comments height label and its row sit only in column 1, rows 10 and 11; column 0
        // stays empty in those rows.
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_CommentsDisplay_Height), 10, column: 1);

        var commentsHeightPanel = new StackPanel { Orientation = Orientation.Horizontal };
        AddToGrid(settingsGrid, commentsHeightPanel, 11, column: 1);
        commentsHeightPanel.Children.Add(CreateInlineText(UIElements.SettingsScreen_CommentsDisplay_Height_PartOne, true));

        // Accepts 1 to 100 as whole numbers. It is placed between the two halves of the sentence
        // shown before and after it.
        var commentsHeightNumericUpDown = Named(nameScope, "CommentsHeightIntegerUpDown", new NumericUpDown());
        commentsHeightNumericUpDown.Width = 50d;
        commentsHeightNumericUpDown.Margin = new Thickness(5d, 0d, 5d, 0d);
        commentsHeightNumericUpDown.FormatString = "#";
        commentsHeightNumericUpDown.Maximum = 100m;
        commentsHeightNumericUpDown.Minimum = 1m;
        commentsHeightNumericUpDown.ParsingNumberStyle = NumberStyles.Integer;
        SetStaticResource(commentsHeightNumericUpDown, StyledElement.ThemeProperty, NumericUpDownThemeKey);
        commentsHeightPanel.Children.Add(commentsHeightNumericUpDown);

        commentsHeightPanel.Children.Add(CreateInlineText(UIElements.SettingsScreen_CommentsDisplay_Height_PartTwo, true));

        // Logging
        AddToGrid(settingsGrid, CreateSectionHeader(UIElements.SettingsScreen_LoggingSettingsSection), 12, columnSpan: 2);
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_AddNugetOnActivityUseMode_Label), 13);
        AddToGrid(settingsGrid, CreateThemedComboBox(nameScope, "AddNugetOnActivityUseModeComboBox"), 14);
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_LogSetter), 15);
        AddToGrid(settingsGrid, CreateThemedComboBox(nameScope, "LogModeComboBox"), 16);

        var logClearingPanel = new StackPanel
        {
            Margin = new Thickness(0d, 20d, 0d, 0d),
            VerticalAlignment = VerticalAlignment.Top
        };
        AddToGrid(settingsGrid, logClearingPanel, 17);

        var logClearingCheckBox = Named(nameScope, "LogClearingModeCheckBox", new CheckBox());
        logClearingCheckBox.Content = UIElements.SettingsScreen_LogClearingMode_Label;
        SetStaticResource(logClearingCheckBox, StyledElement.ThemeProperty, CheckBoxThemeKey);
        logClearingPanel.Children.Add(logClearingCheckBox);

        // A horizontal line made of a check box, text, a milliseconds box and closing text.
        // Passing false to CreateInlineText leaves out the size-14 class, unlike the auto-save
        // line.
        var highlightOnDebugPanel = Named(nameScope, "highileOnDebugStackPanel", new StackPanel());
        AddToGrid(settingsGrid, highlightOnDebugPanel, 18);
        highlightOnDebugPanel.Margin = new Thickness(0d);
        highlightOnDebugPanel.Orientation = Orientation.Horizontal;

        var highlightOnDebugCheckBox = Named(nameScope, "highliteOnDebugCheckBox", new CheckBox());
        highlightOnDebugCheckBox.VerticalAlignment = VerticalAlignment.Center;
        highlightOnDebugCheckBox.Content = UIElements.SettingsScreen_HighliteOnDebugCheckBox;
        SetStaticResource(highlightOnDebugCheckBox, StyledElement.ThemeProperty, CheckBoxThemeKey);
        highlightOnDebugPanel.Children.Add(highlightOnDebugCheckBox);

        highlightOnDebugPanel.Children.Add(CreateInlineText(UIElements.SettingsScreen_HighliteOnDebugTextBlock, false));

        // Accepts 100 to 5000 in steps of 100, so 49 clicks go from the minimum to the maximum.
        // FormatString "#" shows no decimals.
        var highlightMillisecondsNumericUpDown = Named(nameScope, "highlitingMilleconds", new NumericUpDown());
        highlightMillisecondsNumericUpDown.Width = 70d;
        highlightMillisecondsNumericUpDown.Margin = new Thickness(5d, 0d, 5d, 0d);
        highlightMillisecondsNumericUpDown.FormatString = "#";
        highlightMillisecondsNumericUpDown.Increment = 100m;
        highlightMillisecondsNumericUpDown.Maximum = 5000m;
        highlightMillisecondsNumericUpDown.Minimum = 100m;
        highlightMillisecondsNumericUpDown.ParsingNumberStyle = NumberStyles.Integer;
        SetStaticResource(highlightMillisecondsNumericUpDown, StyledElement.ThemeProperty, NumericUpDownThemeKey);
        highlightOnDebugPanel.Children.Add(highlightMillisecondsNumericUpDown);

        highlightOnDebugPanel.Children.Add(CreateInlineText(UIElements.SettingsScreen_HighliteOnDebugMilliseconds, false));

        // The right column's rows 13–16 pair with the left column's log mode fields in the same
        // rows.
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_СollapseStudioMode_Label), 13, column: 1);
        AddToGrid(settingsGrid, CreateThemedComboBox(nameScope, "CollapseStudioModeComboBox"), 14, column: 1);
        AddToGrid(settingsGrid, CreateFieldLabel(UIElements.SettingsScreen_PauseOnScriptExceptionMode_Label), 15, column: 1);
        AddToGrid(settingsGrid, CreateThemedComboBox(nameScope, "PauseOnScriptExceptionModeComboBox"), 16, column: 1);

        // Spans rows 17–18 of column 1, matching the log clearing panel and highlight line in
        // column 0.
        var exceptionHandlingPanel = Named(nameScope, "PauseOnScriptExceptionHandlingModePanel", new StackPanel());
        AddToGrid(settingsGrid, exceptionHandlingPanel, 17, column: 1, rowSpan: 2);
        exceptionHandlingPanel.Orientation = Orientation.Vertical;
        exceptionHandlingPanel.Children.Add(CreateFieldLabel(UIElements.SettingsScreen_PauseOnScriptExceptionHandlingMode_Label));
        exceptionHandlingPanel.Children.Add(CreateThemedComboBox(nameScope, "PauseOnScriptExceptionHandlingModeComboBox"));

        // Row 19 is filled only in column 1; column 0 has nothing in that row.
        var uploadArchivePanel = Named(nameScope, "formatMasterUploadArhivePanel", new StackPanel());
        AddToGrid(settingsGrid, uploadArchivePanel, 19, column: 1);
        uploadArchivePanel.Orientation = Orientation.Vertical;
        uploadArchivePanel.Children.Add(CreateFieldLabel(UIElements.SettingsScreen_UploadMasterFormatArchive_Label));
        uploadArchivePanel.Children.Add(CreateThemedComboBox(nameScope, "uploadMasterFormatArchiveCombobox"));

        // Default directories
        AddToGrid(settingsGrid, CreateSectionHeader(UIElements.Paths_DefaultPathsDirectories), 20, columnSpan: 2);
        AddToGrid(settingsGrid, CreatePathLabel(UIElements.Paths_ScriptDirectory), 21);
        AddToGrid(settingsGrid, CreatePathTextBox(nameScope, "scriptDirectoryPathTextBox", "selectScriptDirectoryButton"), 22);
        AddToGrid(settingsGrid, CreatePathLabel(UIElements.Paths_ProjectDirectory), 23);
        AddToGrid(settingsGrid, CreatePathTextBox(nameScope, "projectDirectoryPathTextBox", "selectProjectDirectoryButton"), 24);

        // Footer
        var footerGrid = new Grid();
        rootGrid.Children.Add(footerGrid);
        Grid.SetRow(footerGrid, 2);
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));

        // Divider above the footer, drawn as a 1-pixel top border spanning all three columns. It
        // is inset 80 on each side like the header divider.
        var footerBorder = new Border
        {
            Margin = new Thickness(80d, 0d, 80d, 0d),
            BorderThickness = new Thickness(0d, 1d, 0d, 0d)
        };
        footerGrid.Children.Add(footerBorder);
        Grid.SetColumn(footerBorder, 0);
        Grid.SetColumnSpan(footerBorder, 3);
        SetStaticResource(footerBorder, Border.BorderBrushProperty, "WelcomeScreen.DividerPrimary");

        var bottomCloseButton = Named(nameScope, "BottomCloseButton", new EvvivioUiKitButton());
        footerGrid.Children.Add(bottomCloseButton);
        Grid.SetColumn(bottomCloseButton, 0);
        bottomCloseButton.Margin = new Thickness(80d, 32d, 0d, 32d);
        bottomCloseButton.Classes.Add("primary");
        bottomCloseButton.Classes.Add("big");
        bottomCloseButton.Content = UIElements.SettingsScreen_CloseButton;

        // The info icon and the text in the next column sit after the close button, aligned to its
        // vertical center.
        var infoIcon = new PathIcon
        {
            Margin = new Thickness(36d, 0d, 0d, 0d),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Classes = { "icon", "info" }
        };
        footerGrid.Children.Add(infoIcon);
        Grid.SetColumn(infoIcon, 1);
        SetStaticResource(infoIcon, TemplatedControl.ForegroundProperty, SecondaryForegroundKey);

        var autoSaveInfoTextBlock = new TextBlock
        {
            Margin = new Thickness(12d, 0d, 0d, 0d),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Classes = { "size-14" },
            Text = UIElements.SettingsScreen_AutoSaveInfo_Label
        };
        footerGrid.Children.Add(autoSaveInfoTextBlock);
        Grid.SetColumn(autoSaveInfoTextBlock, 2);
        SetStaticResource(autoSaveInfoTextBlock, TextBlock.ForegroundProperty, SecondaryForegroundKey);

        // The scope is attached and completed only here, after every Named call above has
        // registered its element, so it holds every name created in this method.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Gives the element its Name and registers it under the same string in the shared scope. It
    /// returns the element with its own type so construction and naming fit in one expression.
    /// Names are meant to be unique within the scope.
    /// </summary>
    private static T Named<T>(NameScope nameScope, string name, T element) where T : StyledElement
    {
        element.Name = name;
        nameScope.Register(name, element);
        return element;
    }

    /// <summary>
    /// Sets only the attached properties that differ from the grid defaults of column 0 and span 1.
    /// For example, AddToGrid(grid, c, 5, columnSpan: 2) sets Row to 5 and ColumnSpan to 2 and
    /// leaves Column alone.
    /// </summary>
    private static void AddToGrid(Grid grid, Control control, int row, int column = 0, int rowSpan = 1, int columnSpan = 1)
    {
        grid.Children.Add(control);
        Grid.SetRow(control, row);
        if (column != 0)
            Grid.SetColumn(control, column);
        if (rowSpan != 1)
            Grid.SetRowSpan(control, rowSpan);
        if (columnSpan != 1)
            Grid.SetColumnSpan(control, columnSpan);
    }

    /// <summary>
    /// Section header: the major class brings the 48 top margin and main brush from the view style,
    /// plus size and weight classes.
    /// </summary>
    private static TextBlock CreateSectionHeader(string text)
    {
        return new TextBlock
        {
            Classes = { "major", "size-16", "medium" },
            Text = text
        };
    }

    /// <summary>
    /// Field label: the minor class brings the 20 top margin and secondary brush.
    /// </summary>
    private static TextBlock CreateFieldLabel(string text)
    {
        return new TextBlock
        {
            Classes = { "minor", "size-14", "semibold" },
            Text = text
        };
    }

    /// <summary>
    /// Uses the header classes, but the local Margin and FontSize take precedence over style
    /// setters. The 48 top margin from major becomes 15 left and 10 top, and the size becomes 14
    /// whatever the size class sets.
    /// </summary>
    private static TextBlock CreatePathLabel(string text)
    {
        return new TextBlock
        {
            Margin = new Thickness(15d, 10d, 0d, 0d),
            Classes = { "major", "size-16", "medium" },
            FontSize = 14d,
            Text = text
        };
    }

    /// <summary>
    /// Text centered vertically beside check boxes and number boxes in horizontal panels. The small
    /// flag adds the size-14 class; without it the text keeps its default size.
    /// </summary>
    private TextBlock CreateInlineText(string text, bool small)
    {
        var textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        if (small)
            textBlock.Classes.Add("size-14");
        SetStaticResource(textBlock, TextBlock.ForegroundProperty, MainForegroundKey);
        textBlock.Text = text;
        return textBlock;
    }

    /// <summary>
    /// Creates a combo box, names it in the shared scope and applies the shared combo box theme.
    /// </summary>
    private ComboBox CreateThemedComboBox(NameScope nameScope, string name)
    {
        var comboBox = Named(nameScope, name, new ComboBox());
        SetStaticResource(comboBox, StyledElement.ThemeProperty, ComboBoxThemeKey);
        return comboBox;
    }

    /// <summary>
    /// Creates a named presenter with a fixed top and right gap so wrapped presenters keep their
    /// spacing. Its content template is resolved from templateKey, so a deferred template factory
    /// runs on this first lookup.
    /// </summary>
    private ContentPresenter CreateExtensionPresenter(NameScope nameScope, string name, string templateKey)
    {
        var presenter = Named(nameScope, name, new ContentPresenter());
        presenter.Margin = new Thickness(0d, 12d, 20d, 0d);
        SetStaticResource(presenter, ContentPresenter.ContentTemplateProperty, templateKey);
        return presenter;
    }

    /// <summary>
    /// Returns only the text box. The folder button lives inside its InnerRightContent, wrapped in
    /// a ContentControl, yet it is registered under its own name in the scope so it can still be
    /// found.
    /// </summary>
    private TextBox CreatePathTextBox(NameScope nameScope, string textBoxName, string buttonName)
    {
        var textBox = Named(nameScope, textBoxName, new TextBox());
        textBox.Margin = new Thickness(15d, 4d, 0d, 0d);

        var selectButton = Named(nameScope, buttonName, new Button());
        selectButton.Width = 24d;
        selectButton.Height = 24d;
        selectButton.Margin = new Thickness(0d, 0d, 4d, 0d);
        selectButton.VerticalAlignment = VerticalAlignment.Center;
        SetStaticResource(selectButton, StyledElement.ThemeProperty, "PathIconButton");
        selectButton.Content = new PathIcon { Classes = { "icon", "folder" } };

        textBox.InnerRightContent = new ContentControl { Content = selectButton };
        return textBox;
    }

    /// <summary>
    /// Looks the key up through this control's resource lookup with its current theme variant
    /// first, then in the application's resources with the application's variant. A key found
    /// nowhere throws KeyNotFoundException rather than returning null.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, ActualThemeVariant, out var value))
            return value;

        var application = Application.Current;
        if (application != null && application.TryFindResource(key, application.ActualThemeVariant, out value))
            return value;

        throw new KeyNotFoundException($"Static resource '{key}' not found.");
    }

    /// <summary>
    /// Resolves the key once and stores the result as a local value. The property does not follow
    /// later resource or theme variant changes, and it overrides any style setter for that
    /// property.
    /// </summary>
    private void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.SetValue(property, FindStaticResource(key));
    }
}
