using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// Languages of the Studio's user interface. Each value is the Windows culture identifier (LCID)
/// of the language, because the start-up builds the UI culture with
/// <c>new CultureInfo((int)language)</c>. Display names are the languages' own names.
/// </summary>
public enum Language
{
    [Display(Name = "Русский")]
    RUSSIAN = 1049,

    [Display(Name = "English")]
    ENGLISH = 1033,

    [Display(Name = "Português")]
    PORTUGUESE = 2070,

    [Display(Name = "Español")]
    SPANISH = 3082,
}
