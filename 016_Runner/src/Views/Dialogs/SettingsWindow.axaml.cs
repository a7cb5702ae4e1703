using Avalonia.Controls;
using Runner.Core.Models.Settings;
using Runner.Core.Settings;
using UiText = Runner.LocalizationUI.Resources;

namespace Runner.Views.Dialogs;

/// <summary>
/// The settings dialog over <see cref="AllSettingsWindowData"/>. OK closes it with a new
/// <see cref="AllSettingsWindowData"/> whose <see cref="SettingsModel"/> is an edited copy (the
/// view model compares it with the one it passed); Cancel or the window's close button give null,
/// and the caller then hands back its input unchanged.
/// </summary>
public partial class SettingsWindow : Window
{
    private readonly AllSettingsWindowData _data = new();

    public SettingsWindow()
    {
        InitializeComponent();
        languageBox.ItemsSource = Enum.GetValues<Language>();
        themeBox.ItemsSource = Enum.GetValues<Theme>();
        existingProjectActionBox.ItemsSource = Enum.GetValues<ExistingProjectActionType>();
        okButton.Click += (_, _) => Close(Edited());
        cancelButton.Click += (_, _) => Close(null);
    }

    public SettingsWindow(AllSettingsWindowData data) : this()
    {
        _data = data;
        var settings = data.SettingsModel;
        languageBox.SelectedItem = settings.Language;
        themeBox.SelectedItem = settings.Theme;
        existingProjectActionBox.SelectedItem = settings.ExistingProjectActionType;
        messagesPortionBox.Value = settings.MessagesPortion;
        removeSelectOrderHistoryBox.IsChecked = settings.RemoveSelectOrderHistory;
        licenseText.Text = data.DisplayedData.HaveLicense ? UiText.Settings_LicensePresent : UiText.Settings_LicenseAbsent;
    }

    /// <summary>The data with the dialog's values, in a copy of the settings.</summary>
    internal AllSettingsWindowData Edited()
    {
        var settings = _data.SettingsModel with
        {
            Language = languageBox.SelectedItem is Language language ? language : _data.SettingsModel.Language,
            Theme = themeBox.SelectedItem is Theme theme ? theme : _data.SettingsModel.Theme,
            ExistingProjectActionType = existingProjectActionBox.SelectedItem is ExistingProjectActionType action
                ? action
                : _data.SettingsModel.ExistingProjectActionType,
            MessagesPortion = messagesPortionBox.Value is { } portion && portion >= 1
                ? (int)portion
                : _data.SettingsModel.MessagesPortion,
            RemoveSelectOrderHistory = removeSelectOrderHistoryBox.IsChecked == true,
        };
        return new AllSettingsWindowData { SettingsModel = settings, DisplayedData = _data.DisplayedData };
    }
}
