using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// The default order of the steps of a new XPath, as the Recorder's <c>ReverseXPathNodes</c>
/// option orders them. The settings screen lists the members by their display names.
/// </summary>
public enum DefaultOrderSortXPath
{
    /// <summary>
    /// From the root down to the element.
    /// </summary>
    [Display(Name = "From the root to the element")]
    Direct,

    /// <summary>
    /// From the element up to the root.
    /// </summary>
    [Display(Name = "From the element to the root")]
    Reverse,
}
