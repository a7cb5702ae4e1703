/*
 * Turns a language, given either as the enum or as its display string, into a flag icon control
 * built from one of four templates set in markup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using BR.Enums;
using Studio.Settings;

namespace Studio.Views.SettingsScreen;

public sealed class LanguageIconTemplateSelector : IDataTemplate
{
    public IDataTemplate? RussiaIconTemplate { get; set; }
    public IDataTemplate? UnitedKingdomIconTemplate { get; set; }
    public IDataTemplate? BrazilIconTemplate { get; set; }
    public IDataTemplate? SpainIconTemplate { get; set; }

    public Control? Build(object? item)
    {
        // A string is converted back to the enum first. Any other kind of item gets no icon.
        Language language;
        switch (item)
        {
            case string s:
                language = s.ConvertFromDisplayValue<Language>();
                break;
            case Language l:
                language = l;
                break;
            default:
                return null;
        }

        // Each template is built with null data because the flag does not depend on the item. A
        // template left unset, or a language not listed, gives null.
        return language switch
        {
            Language.RUSSIAN => RussiaIconTemplate?.Build(null),
            Language.ENGLISH => UnitedKingdomIconTemplate?.Build(null),
            Language.PORTUGUESE => BrazilIconTemplate?.Build(null),
            Language.SPANISH => SpainIconTemplate?.Build(null),
            _ => null
        };
    }

    /// <summary>
    /// Accepts the same two kinds of item that Build handles.
    /// </summary>
    public bool Match(object? data) => data is string or Language;
}
