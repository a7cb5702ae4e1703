using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Studio.Settings;

namespace Studio.Data.Converters;

/// <summary>
/// Gives the height of a comment's text box from two values: whether the comment is collapsed
/// (the step's IsCollapsed) and how many lines its text takes (an int the view keeps in the text
/// box's Tag). A collapsed comment that is longer than the comment height of the settings
/// (<see cref="ApplicationSettings.CommentsHeigth"/>) is cut to that many lines, 17 units each,
/// the line height of the comment view; otherwise, and whenever the comments are not shown
/// collapsible (<see cref="ApplicationSettings.CommentsDisplayMode"/> is not
/// <see cref="CommentsDisplayMode.Toggle"/>), the height is NaN, so the box fits its whole text.
/// Values of other types give <see cref="AvaloniaProperty.UnsetValue"/>.
/// </summary>
public sealed class CommentHeightConverter : IMultiValueConverter
{
    /// <summary>
    /// The LineHeight of the comment's text box in StringCommentStepView.axaml.
    /// </summary>
    private const double LineHeight = 17;

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values is not [bool isCollapsed, int lineCount])
        {
            return AvaloniaProperty.UnsetValue;
        }

        var settings = ApplicationSettings.Default;
        var maxLines = settings.CommentsHeigth;
        if (!isCollapsed || settings.CommentsDisplayMode != CommentsDisplayMode.Toggle || lineCount <= maxLines)
        {
            return double.NaN;
        }

        return Math.Max(maxLines, 0) * LineHeight;
    }
}
