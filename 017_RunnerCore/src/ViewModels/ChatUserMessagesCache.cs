namespace Runner.Core.ViewModels;

/// <summary>
/// The user's earlier texts of a chat, newest first, walked with the Up and Down keys: Up goes to
/// an older text and stops at the oldest, Down goes back to newer ones and then to an empty input.
/// </summary>
public class ChatUserMessagesCache
{
    private readonly string[] _texts;
    private int _position = -1;

    /// <param name="texts">The texts, newest first.</param>
    /// <param name="allMessagesCount">The chat's message count when the cache was made, so the
    /// owner can tell when to make a new one.</param>
    public ChatUserMessagesCache(string[] texts, int allMessagesCount)
    {
        _texts = texts ?? Array.Empty<string>();
        AllChatMessagesCount = allMessagesCount;
    }

    public int AllChatMessagesCount { get; }

    /// <summary>The next older text; the oldest again once reached; empty when there are none.</summary>
    public string GetUpperMessage()
    {
        if (_texts.Length == 0)
        {
            return string.Empty;
        }

        if (_position < _texts.Length - 1)
        {
            _position++;
        }

        return _texts[_position];
    }

    /// <summary>The next newer text, or an empty text after the newest one.</summary>
    public string GetDownerMessage()
    {
        if (_position <= 0)
        {
            _position = -1;
            return string.Empty;
        }

        _position--;
        return _texts[_position];
    }
}
