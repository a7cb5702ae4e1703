using System.Reactive.Concurrency;
using System.Text.Json;
using ReactiveUI;
using Runner.Core.Models;
using Runner.Core.Models.UnreadMessages;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts;
using Runner.Logging;

namespace Runner.Core.Services;

/// <summary>
/// Unread counters of the contacts. The counts live in one static store, kept per contact as the
/// ids of the unread messages and saved to / loaded from <see cref="UnreadMessagesFilePath"/>; the
/// static methods and every instance work on that same store. An instance binds view models (a
/// contact's list item and its chat) into a <see cref="BindModel"/> whose
/// <see cref="BindModel.UnreadCount"/> follows the store.
/// </summary>
public class UnreadMessageService : IUnreadMessageService
{
    private static readonly object StoreLock = new();
    private static readonly Dictionary<Guid, ContactUnreadMessage> Store = new();
    private static bool _storeLoaded;

    private readonly object _bindsLock = new();
    private readonly List<BindModel> _binds = new();

    public UnreadMessageService()
    {
        // The service is a singleton for the life of the application, so the handler is never
        // removed.
        UnreadCountChanged += OnUnreadCountChanged;
    }

    /// <summary>Raised with the contact id and its new count whenever the store changes.</summary>
    private static event Action<Guid, int>? UnreadCountChanged;

    private const string DataDirectoryVariable = "EVVIVIO_RUNNER_DATA_DIR";
    private const string UnreadMessagesFilename = "UnreadMessages.json";

    private static string? _unreadMessagesFilePath;

    /// <summary>
    /// The file of the saved counters: UnreadMessages.json in the Runner's per-user data folder
    /// (the folder named by EVVIVIO_RUNNER_DATA_DIR, else EvvivioRpa/Runner under the local
    /// application data folder), unless set to another file. Setting it drops the counters held
    /// in memory.
    /// </summary>
    public static string UnreadMessagesFilePath
    {
        get
        {
            if (_unreadMessagesFilePath is not null)
            {
                return _unreadMessagesFilePath;
            }

            string? dataDirectory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                dataDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvvivioRpa", "Runner");
            }

            return Path.Combine(dataDirectory, UnreadMessagesFilename);
        }
        set
        {
            // The counters held in memory belong to the former file; the new one is read on next use.
            lock (StoreLock)
            {
                _unreadMessagesFilePath = value;
                Store.Clear();
                _storeLoaded = false;
            }
        }
    }

    #region Static store

    /// <summary>Writes the counters of all contacts with unread messages to the file.</summary>
    public static void SaveUnreadMessagesToFile()
    {
        List<ContactUnreadMessage> snapshot;
        lock (StoreLock)
        {
            EnsureLoaded();
            snapshot = Store.Values
                .Where(x => x.UnreadMessageIds.Count > 0)
                .Select(Copy)
                .ToList();
        }

        try
        {
            string? folder = Path.GetDirectoryName(UnreadMessagesFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string temporaryFile = UnreadMessagesFilePath + ".tmp";
            File.WriteAllText(temporaryFile, JsonSerializer.Serialize(snapshot));
            File.Move(temporaryFile, UnreadMessagesFilePath, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            RunnerLogger.Error($"Unread messages were not saved to {UnreadMessagesFilePath}: {exception.Message}");
        }
    }

    /// <summary>
    /// The counters of all contacts with unread messages. The file is read on first use only;
    /// later calls return the store as it stands.
    /// </summary>
    public static List<ContactUnreadMessage> LoadUnreadMessagesFromFile()
    {
        lock (StoreLock)
        {
            EnsureLoaded();
            return Store.Values
                .Where(x => x.UnreadMessageIds.Count > 0)
                .Select(Copy)
                .ToList();
        }
    }

    /// <summary>Counts one more unread message for the contact; a message counts once.</summary>
    public static void AddUnreadMessage(Guid contactGuid, Guid messageId)
    {
        int count;
        lock (StoreLock)
        {
            ContactUnreadMessage entry = GetOrCreate(contactGuid);
            if (entry.UnreadMessageIds.Contains(messageId))
            {
                return;
            }

            entry.UnreadMessageIds.Add(messageId);
            count = entry.UnreadMessageIds.Count;
        }

        UnreadCountChanged?.Invoke(contactGuid, count);
    }

    /// <summary>Marks every message of the contact as read.</summary>
    public static void ClearUnreadMessages(Guid contactGuid) => SetStoredCount(contactGuid, 0);

    public static int GetUnreadCount(Guid contactGuid)
    {
        lock (StoreLock)
        {
            EnsureLoaded();
            return Store.TryGetValue(contactGuid, out ContactUnreadMessage? entry) ? entry.UnreadMessageIds.Count : 0;
        }
    }

    /// <summary>
    /// Sets the stored count: a lower count keeps the newest ids, a higher one adds ids of messages
    /// not known by id.
    /// </summary>
    private static void SetStoredCount(Guid contactGuid, int count)
    {
        count = Math.Max(0, count);
        lock (StoreLock)
        {
            ContactUnreadMessage entry = GetOrCreate(contactGuid);
            if (entry.UnreadMessageIds.Count == count)
            {
                return;
            }

            if (entry.UnreadMessageIds.Count > count)
            {
                entry.UnreadMessageIds.RemoveRange(0, entry.UnreadMessageIds.Count - count);
            }

            while (entry.UnreadMessageIds.Count < count)
            {
                entry.UnreadMessageIds.Add(Guid.NewGuid());
            }
        }

        UnreadCountChanged?.Invoke(contactGuid, count);
    }

    private static ContactUnreadMessage GetOrCreate(Guid contactGuid)
    {
        EnsureLoaded();
        if (!Store.TryGetValue(contactGuid, out ContactUnreadMessage? entry))
        {
            entry = new ContactUnreadMessage { ContactGuid = contactGuid };
            Store[contactGuid] = entry;
        }

        return entry;
    }

    /// <summary>Reads the file into the store once; called under <see cref="StoreLock"/>.</summary>
    private static void EnsureLoaded()
    {
        if (_storeLoaded)
        {
            return;
        }

        _storeLoaded = true;
        try
        {
            if (!File.Exists(UnreadMessagesFilePath))
            {
                return;
            }

            List<ContactUnreadMessage>? saved =
                JsonSerializer.Deserialize<List<ContactUnreadMessage>>(File.ReadAllText(UnreadMessagesFilePath));
            foreach (ContactUnreadMessage entry in saved ?? new())
            {
                if (!Store.ContainsKey(entry.ContactGuid))
                {
                    Store[entry.ContactGuid] = new ContactUnreadMessage
                    {
                        ContactGuid = entry.ContactGuid,
                        UnreadMessageIds = entry.UnreadMessageIds?.Distinct().ToList() ?? new()
                    };
                }
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            RunnerLogger.Error($"Unread messages were not loaded from {UnreadMessagesFilePath}: {exception.Message}");
        }
    }

    private static ContactUnreadMessage Copy(ContactUnreadMessage entry) => new()
    {
        ContactGuid = entry.ContactGuid,
        UnreadMessageIds = entry.UnreadMessageIds.ToList()
    };

    #endregion

    #region IUnreadMessageService

    /// <summary>
    /// The view model of type <typeparamref name="T"/> bound with the given one (the given one
    /// itself when it is a <typeparamref name="T"/> and no other bound one is), or null.
    /// </summary>
    public T GetViewModel<T>(object viewModel)
        where T : class
    {
        BindModel? bind = GetBind(viewModel);
        T? bound = bind?.ViewModels.OfType<T>().FirstOrDefault(x => !ReferenceEquals(x, viewModel));
        return bound ?? (viewModel as T)!;
    }

    public void SetUnreadCount(object viewModel, int count)
    {
        BindModel? bind = GetBind(viewModel);
        Guid contactGuid = bind?.ContactGuid ?? GetContactGuid(viewModel);
        if (contactGuid == Guid.Empty)
        {
            if (bind is not null)
            {
                SetOnMainThread(bind, count);
            }

            return;
        }

        SetStoredCount(contactGuid, count);
    }

    /// <summary>As <see cref="SetUnreadCount(object, int)"/>, after the delay in milliseconds.</summary>
    public void SetUnreadCount(object viewModel, int count, int delay)
    {
        if (delay <= 0)
        {
            SetUnreadCount(viewModel, count);
            return;
        }

        _ = Task.Delay(delay).ContinueWith(_ => SetUnreadCount(viewModel, count), TaskScheduler.Default);
    }

    /// <summary>
    /// Binds the view models into one group, taking them out of any group they were in; the group
    /// shows the stored count of the contact named by its chat or contact view model.
    /// </summary>
    public void SetBind(params object[] viewModels)
    {
        ArgumentNullException.ThrowIfNull(viewModels);

        List<object> members = viewModels.Where(x => x is not null).Distinct(ReferenceEqualityComparer.Instance).ToList();
        Guid contactGuid = members.Select(GetContactGuid).FirstOrDefault(x => x != Guid.Empty);
        var bind = new BindModel(contactGuid, members);

        lock (_bindsLock)
        {
            _binds.RemoveAll(x => members.Any(x.Contains));
            _binds.Add(bind);
        }

        if (contactGuid != Guid.Empty)
        {
            bind.UnreadCount = GetUnreadCount(contactGuid);
        }

        // The contact's row shows the group's count.
        foreach (ContactViewModel contact in members.OfType<ContactViewModel>())
        {
            RxApp.MainThreadScheduler.Schedule(() => contact.UnreadBind = bind);
        }
    }

    /// <summary>The group of the view model, or null when it is not bound.</summary>
    public BindModel GetBind(object viewModel)
    {
        lock (_bindsLock)
        {
            return _binds.FirstOrDefault(x => x.Contains(viewModel))!;
        }
    }

    /// <summary>
    /// Drops the view model's group; the stored counter of its contact goes too, as the contact
    /// has left the list.
    /// </summary>
    public void Remove(object viewModel)
    {
        BindModel? bind;
        lock (_bindsLock)
        {
            bind = _binds.FirstOrDefault(x => x.Contains(viewModel));
            if (bind is not null)
            {
                _binds.Remove(bind);
            }
        }

        Guid contactGuid = bind?.ContactGuid ?? GetContactGuid(viewModel);
        if (contactGuid != Guid.Empty)
        {
            lock (StoreLock)
            {
                EnsureLoaded();
                Store.Remove(contactGuid);
            }
        }
    }

    #endregion

    private void OnUnreadCountChanged(Guid contactGuid, int count)
    {
        List<BindModel> binds;
        lock (_bindsLock)
        {
            binds = _binds.Where(x => x.ContactGuid == contactGuid).ToList();
        }

        foreach (BindModel bind in binds)
        {
            SetOnMainThread(bind, count);
        }
    }

    private static void SetOnMainThread(BindModel bind, int count)
    {
        RxApp.MainThreadScheduler.Schedule(() => bind.UnreadCount = count);
    }

    private static Guid GetContactGuid(object viewModel) => viewModel switch
    {
        ChatViewModel chat => chat.ContactGuid,
        ContactViewModel contact => contact.ContactGuid,
        _ => Guid.Empty
    };
}
