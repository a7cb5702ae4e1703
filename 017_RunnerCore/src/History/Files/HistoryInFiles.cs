using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Abstractions;
using System.Text.Json;
using System.Text.Json.Serialization;
using Runner.Core.Contacts;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.Content;
using Runner.Core.Models.Settings;
using Runner.Core.Services;
using Runner.Core.Settings;
using Runner.Logging;

namespace Runner.Core.History.Files;

/// <summary>
/// Keeps each contact's history as JSON lines in the contact's history folder: one file of
/// messages per day ("yyyy-MM-dd.jsonl"), the messages' content per day in "Content", and robot log
/// lines per day and launch in "RobotLogs/yyyy-MM-dd/{launch id}.jsonl". Every file operation runs
/// on one background worker in the order it was asked for, so writes keep the order of the
/// messages and a read or removal sees all writes asked for before it. History is read back in
/// portions, newest first: each <see cref="LoadMessageHistoryAsync"/> for a contact returns the
/// portion just older than the one before, until the history is removed or rewritten.
/// </summary>
public sealed class HistoryInFiles : IHistoryService
{
    #region Constants

    private const string FileExtension = ".jsonl";
    private const string DayFormat = "yyyy-MM-dd";
    private const string ContentFolderName = "Content";
    private const string RobotLogsFolderName = "RobotLogs";

    #endregion

    #region Private fields

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly IFileSystem _fileSystem;
    private readonly ISettings? _settings;
    private readonly SyncDataProcessingService<string> _fileOperations = new();

    /// <summary>
    /// Per history folder: the day file being read and how many of its lines, from the start, are
    /// not returned yet.
    /// </summary>
    private readonly ConcurrentDictionary<string, (DateOnly Day, int Remaining)> _portionCursors = new();

    #endregion

    #region Constructor

    /// <param name="fileSystem">Where the files are.</param>
    /// <param name="settings">When given, the portion size is read from the settings before each load.</param>
    public HistoryInFiles(IFileSystem fileSystem, ISettings? settings = null)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _settings = settings;
    }

    #endregion

    #region IHistoryService

    /// <summary>Number of messages one load returns at most.</summary>
    public int MessagesPortion { get; set; } = SettingsModel.DefaultMessagesPortion;

    /// <summary>Time of the newest stored message, or <see cref="DateTime.MinValue"/> when there is none.</summary>
    public DateTime GetLastMessageDate(IContact contact)
    {
        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return DateTime.MinValue;
        }

        foreach (DateOnly day in GetDays(folder).AsEnumerable().Reverse())
        {
            string[] lines = ReadLines(GetDayFile(folder, day));
            for (int index = lines.Length - 1; index >= 0; index--)
            {
                if (TryParse(lines[index], out Message? message))
                {
                    return message!.DateTime;
                }
            }
        }

        return DateTime.MinValue;
    }

    /// <summary>Time of the oldest stored message, or <see cref="DateTime.MinValue"/> when there is none.</summary>
    public Task<DateTime> GetFirstMessageDate(IContact contact)
    {
        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return Task.FromResult(DateTime.MinValue);
        }

        return RunAsync(folder, () =>
        {
            foreach (DateOnly day in GetDays(folder))
            {
                foreach (string line in ReadLines(GetDayFile(folder, day)))
                {
                    if (TryParse(line, out Message? message))
                    {
                        return message!.DateTime;
                    }
                }
            }

            return DateTime.MinValue;
        });
    }

    /// <summary>
    /// Repairs the contact's message files in place: unreadable lines and repeated ids go, and each
    /// message is put into the file of its day in time order. Portions start again from the newest.
    /// </summary>
    public Task EditHistoryAsync(IContact contact)
    {
        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return Task.CompletedTask;
        }

        return RunAsync(folder, () =>
        {
            var messages = new List<Message>();
            var ids = new HashSet<Guid>();
            List<DateOnly> days = GetDays(folder);
            foreach (DateOnly day in days)
            {
                foreach (string line in ReadLines(GetDayFile(folder, day)))
                {
                    if (TryParse(line, out Message? message) && ids.Add(message!.Id))
                    {
                        messages.Add(message);
                    }
                }
            }

            foreach (DateOnly day in days)
            {
                _fileSystem.File.Delete(GetDayFile(folder, day));
            }

            foreach (IGrouping<DateOnly, Message> dayMessages in messages
                         .OrderBy(x => x.DateTime)
                         .GroupBy(x => DateOnly.FromDateTime(x.DateTime)))
            {
                _fileSystem.File.WriteAllLines(GetDayFile(folder, dayMessages.Key),
                    dayMessages.Select(x => JsonSerializer.Serialize(x, JsonOptions)));
            }

            _portionCursors.TryRemove(Normalize(folder), out _);
            return true;
        });
    }

    /// <summary>
    /// The log lines the launch had written up to <paramref name="messageDateTime"/>, oldest first,
    /// from the launch's file of that day and of any other day it ran through.
    /// </summary>
    public Task<List<IContent>> LoadRobotLaunchLogsAsync(Guid launchId, DateTime messageDateTime, ITaskContact contact)
    {
        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return Task.FromResult(new List<IContent>());
        }

        return RunAsync(folder, () =>
        {
            string logsFolder = _fileSystem.Path.Combine(folder, RobotLogsFolderName);
            var files = new List<string>();
            string messageDayFile = GetRobotLogFile(folder, DateOnly.FromDateTime(messageDateTime), launchId);
            if (_fileSystem.File.Exists(messageDayFile))
            {
                files.Add(messageDayFile);
            }

            if (_fileSystem.Directory.Exists(logsFolder))
            {
                files.AddRange(_fileSystem.Directory
                    .GetFiles(logsFolder, launchId + FileExtension, SearchOption.AllDirectories)
                    .Where(x => !string.Equals(Normalize(x), Normalize(messageDayFile), StringComparison.Ordinal)));
            }

            return files
                .SelectMany(ReadLines)
                .Select(line => TryParse(line, out MessageContent? content) ? content : null)
                .Where(x => x is not null && x.LaunchId == launchId && x.DateTime <= messageDateTime)
                .DistinctBy(x => x!.Id)
                .OrderBy(x => x!.DateTime)
                .Cast<IContent>()
                .ToList();
        });
    }

    /// <summary>
    /// The next older portion of the contact's messages, oldest first; an empty list when all of
    /// the history has been returned.
    /// </summary>
    public async Task<List<IMessage>> LoadMessageHistoryAsync(IContact contact)
    {
        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return new List<IMessage>();
        }

        await RefreshMessagesPortionAsync().ConfigureAwait(false);
        int portion = MessagesPortion > 0 ? MessagesPortion : SettingsModel.DefaultMessagesPortion;

        return await RunAsync(folder, () =>
        {
            string key = Normalize(folder);
            (DateOnly Day, int Remaining) cursor = _portionCursors.TryGetValue(key, out var stored)
                ? stored
                : (DateOnly.MaxValue, 0);

            var portionMessages = new List<IMessage>();
            List<DateOnly> days = GetDays(folder);
            string[]? lines = cursor.Remaining > 0 ? ReadLines(GetDayFile(folder, cursor.Day)) : null;

            while (portionMessages.Count < portion)
            {
                if (cursor.Remaining <= 0 || lines is null)
                {
                    DateOnly current = cursor.Day;
                    List<DateOnly> olderDays = days.Where(x => x < current).ToList();
                    if (olderDays.Count == 0)
                    {
                        break;
                    }

                    lines = ReadLines(GetDayFile(folder, olderDays[^1]));
                    cursor = (olderDays[^1], lines.Length);
                    continue;
                }

                int take = Math.Min(portion - portionMessages.Count, Math.Min(cursor.Remaining, lines.Length));
                if (take <= 0)
                {
                    cursor = (cursor.Day, 0);
                    continue;
                }

                int start = Math.Min(cursor.Remaining, lines.Length) - take;
                var older = new List<IMessage>();
                for (int index = start; index < start + take; index++)
                {
                    if (TryParse(lines[index], out Message? message))
                    {
                        older.Add(message!);
                    }
                }

                portionMessages.InsertRange(0, older);
                cursor = (cursor.Day, start);
            }

            _portionCursors[key] = cursor;
            return portionMessages;
        }).ConfigureAwait(false);
    }

    /// <summary>Deletes everything in the history folder (the folder stays); portions start again.</summary>
    public Task RemoveHistoryAsync(string pathToContactHistory)
    {
        if (string.IsNullOrWhiteSpace(pathToContactHistory))
        {
            return Task.CompletedTask;
        }

        return RunAsync(pathToContactHistory, () =>
        {
            if (_fileSystem.Directory.Exists(pathToContactHistory))
            {
                foreach (string file in _fileSystem.Directory.GetFiles(pathToContactHistory))
                {
                    _fileSystem.File.Delete(file);
                }

                foreach (string directory in _fileSystem.Directory.GetDirectories(pathToContactHistory))
                {
                    _fileSystem.Directory.Delete(directory, recursive: true);
                }
            }

            _portionCursors.TryRemove(Normalize(pathToContactHistory), out _);
            return true;
        });
    }

    /// <summary>
    /// Appends the message to the file of its day. Chat decorations and chat-only messages are not
    /// stored.
    /// </summary>
    public Task WriteMessage(IContact contact, IMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        string? folder = GetHistoryFolder(contact);
        if (folder is null || !message.Type.IsConversation())
        {
            return Task.CompletedTask;
        }

        string line = JsonSerializer.Serialize(ToStored(message), JsonOptions);
        return AppendAsync(folder, GetDayFile(folder, DateOnly.FromDateTime(message.DateTime)), line);
    }

    /// <summary>Appends the content to the content file of its day.</summary>
    public Task WriteContent(IContact contact, IContent content)
    {
        ArgumentNullException.ThrowIfNull(content);

        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return Task.CompletedTask;
        }

        string file = _fileSystem.Path.Combine(folder, ContentFolderName,
            DateOnly.FromDateTime(content.DateTime).ToString(DayFormat, CultureInfo.InvariantCulture) + FileExtension);
        return AppendAsync(folder, file, JsonSerializer.Serialize(ToStored(content), JsonOptions));
    }

    /// <summary>Appends the content to the log file of its launch and day.</summary>
    public Task WriteRobotLogContent(IContact contact, IContent content)
    {
        ArgumentNullException.ThrowIfNull(content);

        string? folder = GetHistoryFolder(contact);
        if (folder is null)
        {
            return Task.CompletedTask;
        }

        string file = GetRobotLogFile(folder, DateOnly.FromDateTime(content.DateTime), content.LaunchId);
        return AppendAsync(folder, file, JsonSerializer.Serialize(ToStored(content), JsonOptions));
    }

    #endregion

    #region Private methods

    private async Task RefreshMessagesPortionAsync()
    {
        if (_settings is null)
        {
            return;
        }

        try
        {
            SettingsModel settings = await _settings.ReadSettingsAsync().ConfigureAwait(false);
            if (settings.MessagesPortion > 0)
            {
                MessagesPortion = settings.MessagesPortion;
            }
        }
        catch (Exception exception)
        {
            RunnerLogger.Error($"History portion size was not read from the settings: {exception.Message}");
        }
    }

    private Task AppendAsync(string folder, string file, string line)
    {
        return RunAsync(folder, () =>
        {
            _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(file)!);
            _fileSystem.File.AppendAllText(file, line + Environment.NewLine);
            return true;
        });
    }

    /// <summary>Queues the operation on the file worker; the task gives its result or exception.</summary>
    private Task<TResult> RunAsync<TResult>(string folder, Func<TResult> operation)
    {
        var result = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        var handler = new MessageHandler<string>(folder, _ =>
        {
            try
            {
                result.TrySetResult(operation());
            }
            catch (Exception exception)
            {
                RunnerLogger.Error($"History operation in {folder} failed: {exception.Message}");
                result.TrySetException(exception);
            }

            return Task.CompletedTask;
        });

        _fileOperations.Execute(handler);
        if (handler.Completion.IsCanceled)
        {
            result.TrySetCanceled();
        }

        return result.Task;
    }

    private static string? GetHistoryFolder(IContact? contact)
    {
        string? folder = contact?.Paths?.HistoryFolder;
        return string.IsNullOrWhiteSpace(folder) ? null : folder;
    }

    /// <summary>The days that have a message file, oldest first.</summary>
    private List<DateOnly> GetDays(string folder)
    {
        if (!_fileSystem.Directory.Exists(folder))
        {
            return new List<DateOnly>();
        }

        return _fileSystem.Directory
            .GetFiles(folder, "*" + FileExtension)
            .Select(x => _fileSystem.Path.GetFileNameWithoutExtension(x))
            .Select(x => DateOnly.TryParseExact(x, DayFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly day)
                ? (DateOnly?)day
                : null)
            .Where(x => x.HasValue)
            .Select(x => x!.Value)
            .Order()
            .ToList();
    }

    private string GetDayFile(string folder, DateOnly day) =>
        _fileSystem.Path.Combine(folder, day.ToString(DayFormat, CultureInfo.InvariantCulture) + FileExtension);

    private string GetRobotLogFile(string folder, DateOnly day, Guid launchId) =>
        _fileSystem.Path.Combine(folder, RobotLogsFolderName, day.ToString(DayFormat, CultureInfo.InvariantCulture),
            launchId + FileExtension);

    private string[] ReadLines(string file)
    {
        try
        {
            return _fileSystem.File.Exists(file) ? _fileSystem.File.ReadAllLines(file) : Array.Empty<string>();
        }
        catch (IOException exception)
        {
            RunnerLogger.Error($"History file {file} was not read: {exception.Message}");
            return Array.Empty<string>();
        }
    }

    private string Normalize(string path) => _fileSystem.Path.GetFullPath(path).TrimEnd('/', '\\');

    /// <summary>Reads one stored line; a damaged or partly written line gives false.</summary>
    private static bool TryParse<T>(string line, out T? value)
        where T : class
    {
        value = null;
        if (string.IsNullOrWhiteSpace(line))
        {
            return false;
        }

        try
        {
            value = JsonSerializer.Deserialize<T>(line, JsonOptions);
            return value is not null;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private static Message ToStored(IMessage message) => message as Message ?? new Message
    {
        Id = message.Id,
        Text = message.Text,
        SenderType = message.SenderType,
        SenderAlias = message.SenderAlias,
        DateTime = message.DateTime,
        Type = message.Type,
        LaunchId = message.LaunchId
    };

    private static MessageContent ToStored(IContent content) => content as MessageContent ?? new MessageContent
    {
        Id = content.Id,
        MessageId = content.MessageId,
        LaunchId = content.LaunchId,
        DateTime = content.DateTime,
        Type = content.Type,
        Text = content.Text
    };

    #endregion
}
