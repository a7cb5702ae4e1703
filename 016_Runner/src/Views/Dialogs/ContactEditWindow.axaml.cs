using Avalonia.Controls;
using Runner.Core.Contacts;
using UiText = Runner.LocalizationUI.Resources;

namespace Runner.Views.Dialogs;

/// <summary>
/// One small dialog for every contact edit (local task, master task, task run, master
/// connection) and for a new master connection: it shows the fields of a
/// <see cref="ContactEditForm"/> that are not null. <c>ShowDialog&lt;bool&gt;</c> gives true when
/// OK was pressed, and then the form holds the edited values. The name and icon letters are
/// checked against <see cref="ContactHelper"/>'s rules before the dialog closes.
/// </summary>
public partial class ContactEditWindow : Window
{
    private readonly ContactEditForm _form = new();

    public ContactEditWindow()
    {
        InitializeComponent();
        displayNameBox.MaxLength = ContactHelper.MaxContactDisplayNameLength;
        iconLettersBox.MaxLength = ContactHelper.MaxIconCharactersLength;
        descriptionBox.MaxLength = ContactHelper.MaxContactDescriptionLength;
        okButton.Click += (_, _) => Accept();
        cancelButton.Click += (_, _) => Close(false);
    }

    public ContactEditWindow(ContactEditForm form) : this()
    {
        _form = form;
        Title = form.Title;

        Show(displayNameLabel, displayNameBox, form.DisplayName);
        Show(iconLettersLabel, iconLettersBox, form.IconLetters);
        Show(descriptionLabel, descriptionBox, form.Description);
        Show(addressLabel, addressBox, form.Address);
        Show(loginLabel, loginBox, form.Login);
        Show(passwordLabel, passwordBox, form.Password);
        autoConnectBox.IsVisible = form.AutoConnect.HasValue;
        autoConnectBox.IsChecked = form.AutoConnect ?? false;
        writeStepsBox.IsVisible = form.WriteRobotSteps.HasValue;
        writeStepsBox.IsChecked = form.WriteRobotSteps ?? false;

        Opened += (_, _) => displayNameBox.Focus();
    }

    private static void Show(TextBlock label, TextBox box, string? value)
    {
        label.IsVisible = box.IsVisible = value is not null;
        box.Text = value;
    }

    /// <summary>Why the values can't be taken, or null when they can.</summary>
    internal string? Validate()
    {
        var name = displayNameBox.Text?.Trim() ?? string.Empty;
        if (displayNameBox.IsVisible && !ContactHelper.ContactDisplayNameRegex.IsMatch(name))
            return string.IsNullOrEmpty(name) ? UiText.EditContact_NameRequired : UiText.EditContact_NameInvalid;
        var letters = iconLettersBox.Text?.Trim() ?? string.Empty;
        if (iconLettersBox.IsVisible && letters.Length > 0 && !ContactHelper.ContactCharactersRegex.IsMatch(letters))
            return UiText.EditContact_IconLettersInvalid;
        return null;
    }

    private void Accept()
    {
        if (Validate() is { } error)
        {
            errorText.Text = error;
            errorText.IsVisible = true;
            return;
        }

        if (_form.DisplayName is not null)
            _form.DisplayName = displayNameBox.Text?.Trim() ?? string.Empty;
        if (_form.IconLetters is not null)
            _form.IconLetters = iconLettersBox.Text?.Trim() ?? string.Empty;
        if (_form.Description is not null)
            _form.Description = descriptionBox.Text ?? string.Empty;
        if (_form.Address is not null)
            _form.Address = addressBox.Text?.Trim() ?? string.Empty;
        if (_form.Login is not null)
            _form.Login = loginBox.Text ?? string.Empty;
        if (_form.Password is not null)
            _form.Password = passwordBox.Text ?? string.Empty;
        if (_form.AutoConnect.HasValue)
            _form.AutoConnect = autoConnectBox.IsChecked == true;
        if (_form.WriteRobotSteps.HasValue)
            _form.WriteRobotSteps = writeStepsBox.IsChecked == true;
        Close(true);
    }
}
