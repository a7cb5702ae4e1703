using System.Globalization;
using Avalonia.Data.Converters;
using Runner.Core.ViewModels.Messages;

namespace Runner.Converters;

/// <summary>
/// The sender label of a chat message ("from Runner"), through
/// <see cref="MessageInfoDecorations.GetSenderName"/>; bound to the message view model itself.
/// </summary>
public sealed class MessageSenderNameConverter : IValueConverter
{
    public static MessageSenderNameConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is MessageViewModel message
            ? MessageInfoDecorations.GetSenderName(message.SenderAlias, message.Message)
            : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Whether a chat message shows its sender label, through
/// <see cref="MessageInfoDecorations.GetSenderVisibility"/>. Date separators and the
/// empty-history placeholder never show one.
/// </summary>
public sealed class MessageSenderVisibilityConverter : IValueConverter
{
    public static MessageSenderVisibilityConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is MessageViewModel { IsSystem: false } message
           && MessageInfoDecorations.GetSenderVisibility(message.SenderAlias, message.Message);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
