using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace Studio.Controls;

/// <summary>
/// The resources of the UI kit that the settings screen looks up when it builds itself, and
/// fails without: the brushes of its text, dividers and background (light and dark), and the
/// themes of its combo boxes, check boxes, number fields and folder buttons. The application
/// merges it into its resources after its FluentTheme:
/// <c>&lt;ResourceDictionary.MergedDictionaries&gt;&lt;controls:UiKitResources /&gt;&lt;/ResourceDictionary.MergedDictionaries&gt;</c>.
/// A key the application defines itself wins over the same key here.
/// </summary>
public class UiKitResources : ResourceDictionary
{
    public UiKitResources()
    {
        // The light colours also serve a lookup made before an element knows its theme.
        ThemeDictionaries[ThemeVariant.Default] = Light();
        ThemeDictionaries[ThemeVariant.Light] = Light();
        static ResourceDictionary Light() => new()
        {
            ["WelcomeScreen.ForegroundMainBrush"] = new SolidColorBrush(Color.Parse("#1F2328")),
            ["WelcomeScreen.ForegroundSecondaryBrush"] = new SolidColorBrush(Color.Parse("#57606A")),
            ["WelcomeScreen.DividerPrimary"] = new SolidColorBrush(Color.Parse("#D0D7DE")),
            ["SettingsScreen.BackgroundBrush"] = new SolidColorBrush(Color.Parse("#FFFFFF")),
            ["Background.Accent"] = new SolidColorBrush(Color.Parse("#FFFFFF")),
            ["Layout.Accent"] = new SolidColorBrush(Color.Parse("#F6F8FA")),
            ["Text.Black"] = new SolidColorBrush(Color.Parse("#1F2328")),
            ["States.Brand.Active"] = new SolidColorBrush(Color.Parse("#0969DA")),
            ["Gray50"] = new SolidColorBrush(Color.Parse("#6E7781")),
        };
        ThemeDictionaries[ThemeVariant.Dark] = new ResourceDictionary
        {
            ["WelcomeScreen.ForegroundMainBrush"] = new SolidColorBrush(Color.Parse("#E6EDF3")),
            ["WelcomeScreen.ForegroundSecondaryBrush"] = new SolidColorBrush(Color.Parse("#9DA7B3")),
            ["WelcomeScreen.DividerPrimary"] = new SolidColorBrush(Color.Parse("#30363D")),
            ["SettingsScreen.BackgroundBrush"] = new SolidColorBrush(Color.Parse("#0D1117")),
            ["Background.Accent"] = new SolidColorBrush(Color.Parse("#0D1117")),
            ["Layout.Accent"] = new SolidColorBrush(Color.Parse("#161B22")),
            ["Text.Black"] = new SolidColorBrush(Color.Parse("#E6EDF3")),
            ["States.Brand.Active"] = new SolidColorBrush(Color.Parse("#58A6FF")),
            ["Gray50"] = new SolidColorBrush(Color.Parse("#8B949E")),
        };

        // The themes build on the application's own theme of each control, which is there only
        // once the application's styles are loaded, so they are made at their first lookup.
        AddDeferred("EvvivioUiKitComboBoxTheme", _ => CreateTheme<ComboBox>(
            new Setter(Layoutable.MinWidthProperty, 300d),
            new Setter(Layoutable.MarginProperty, new Thickness(0d, 4d, 0d, 0d))));
        AddDeferred("EvvivioUiKitCheckBoxTheme", _ => CreateTheme<CheckBox>());
        AddDeferred("StudioWindow", _ => CreateTheme<Window>());
        // The settings screen's number fields are narrow: they show the number alone, changed by
        // typing, the arrow keys or the wheel.
        AddDeferred("SettingsNumericUpDownTheme", _ => CreateTheme<NumericUpDown>(
            new Setter(NumericUpDown.ShowButtonSpinnerProperty, false),
            new Setter(Layoutable.MinWidthProperty, 0d)));
        AddDeferred("PathIconButton", _ => CreateTheme<Button>(
            new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d)),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(0d))));
    }

    private static ControlTheme CreateTheme<T>(params Setter[] setters) where T : Control
    {
        var theme = new ControlTheme(typeof(T))
        {
            BasedOn = Application.Current?.FindResource(typeof(T)) as ControlTheme,
        };
        foreach (var setter in setters)
        {
            theme.Setters.Add(setter);
        }

        return theme;
    }
}
