using System.Globalization;
using System.IO.Abstractions;
using System.Reflection;
using System.Runtime.Loader;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NLog;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Runner;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Services;
using Runner.Core.Statuses;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.Contacts
{
	/// <summary>
	/// Keeps the contacts as files under the Runner's data folder (<see cref="ContactPaths.DataFolder"/>):
	/// one folder per contact, Contacts/&lt;kind&gt;/&lt;Guid&gt;, holding its settings file (JSON), its
	/// history folder and, for tasks, its launches, project and rollback folders. The Runner's own
	/// contact lives in the Runner folder. Plug-in contacts are loaded from the custom-contacts folder;
	/// only their Guid and class are stored.
	/// </summary>
	public class ContactService : IContactService
	{
		/// <summary>Most contacts the list holds.</summary>
		private const int MaxContactsCount = 200;

		private const string ContactsFolderName = "Contacts";
		private const string LastMessageFileName = "lastMessage.txt";
		private const string RollbackVersionFileName = "version.txt";
		private const string RunnerDisplayName = "Evvivio Runner";
		private const string RunnerIconLetters = "ER";

		private static readonly string[] ProjectExtensions = [".pixproj", ".zip"];

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private static readonly JsonSerializerSettings SerializerSettings = new()
		{
			Formatting = Formatting.Indented,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Converters = { new StringEnumConverter() }
		};

		private static int _pluginResolverInstalled;

		private readonly IFileSystem _fileSystem;
		private readonly SemaphoreSlim _writeLock = new(1, 1);
		private List<CustomContact> _customContacts = [];

		public ContactService(IFileSystem fileSystem)
		{
			ArgumentNullException.ThrowIfNull(fileSystem);

			_fileSystem = fileSystem;
		}

		#region Saving and removing

		/// <inheritdoc />
		public async Task SaveContactAsync(IContact contactToSave)
		{
			ArgumentNullException.ThrowIfNull(contactToSave);

			ContactPaths paths = GetPaths(contactToSave);
			CreateContactFolders(contactToSave);

			// A plug-in contact stores only what ties it to its folder across runs.
			object content = contactToSave is CustomContact customContact
				? new CustomContactInitData { Guid = customContact.Guid, StoredUniqueObjectName = customContact.StoredUniqueObjectName }
				: contactToSave;

			await WriteTextAsync(paths.ContactSettingsFilename, JsonConvert.SerializeObject(content, SerializerSettings));
		}

		/// <summary>
		/// Deletes the contact's folder with its settings, history and launches. The project file of
		/// a local task stays, as it belongs to the user. The Runner contact cannot be removed.
		/// </summary>
		public async Task RemoveContactAsync(IContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			if (contact is RunnerContact)
			{
				throw new InvalidOperationException("The Runner contact cannot be removed.");
			}

			ContactPaths paths = GetPaths(contact);

			await _writeLock.WaitAsync();
			try
			{
				if (_fileSystem.Directory.Exists(paths.ContactPath))
				{
					_fileSystem.Directory.Delete(paths.ContactPath, recursive: true);
				}
			}
			finally
			{
				_writeLock.Release();
			}

			if (contact is CustomContact customContact)
			{
				_customContacts = _customContacts.Where(x => x != customContact).ToList();
			}

			Logger.Info($"Contact '{contact.DisplayStyle?.DisplayName}' ({contact.Guid}) removed.");
		}

		/// <summary>Stores the current time as the contact's last message time (the list is ordered by it).</summary>
		public async Task UpdateLastMessageDateTimeAsync(IContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			string file = _fileSystem.Path.Combine(GetPaths(contact).ContactPath, LastMessageFileName);
			await WriteTextAsync(file, DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
		}

		#endregion

		#region Project and rollback

		/// <summary>True when an update left the previous project file in the rollback folder.</summary>
		public bool HasRollback(IContact contact)
		{
			return contact is ITaskContact taskContact && GetRollbackProjectFile(taskContact) is not null;
		}

		/// <summary>Version of the project kept for rollback; empty when it had none.</summary>
		public string GetRollbackVersion(IContact contact)
		{
			TaskContactPaths paths = GetRollbackPathsOrThrow(contact);

			string versionFile = _fileSystem.Path.Combine(paths.RollbackFolder, RollbackVersionFileName);
			return _fileSystem.File.Exists(versionFile) ? _fileSystem.File.ReadAllText(versionFile).Trim() : string.Empty;
		}

		/// <summary>
		/// Puts the project kept for rollback back in place of the current one, with its version,
		/// and forgets the rollback.
		/// </summary>
		public async Task RollbackProjectAsync(IContact contact)
		{
			TaskContactPaths paths = GetRollbackPathsOrThrow(contact);
			var taskContact = (ITaskContact)contact;
			string rollbackFile = GetRollbackProjectFile(taskContact)!;
			string version = GetRollbackVersion(contact);

			await _writeLock.WaitAsync();
			try
			{
				if (string.IsNullOrEmpty(taskContact.ProjectFilename))
				{
					taskContact.ProjectFilename = _fileSystem.Path.Combine(paths.ProjectFolder, _fileSystem.Path.GetFileName(rollbackFile));
				}

				_fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(taskContact.ProjectFilename)!);
				_fileSystem.File.Copy(rollbackFile, taskContact.ProjectFilename, overwrite: true);
				_fileSystem.Directory.Delete(paths.RollbackFolder, recursive: true);
			}
			finally
			{
				_writeLock.Release();
			}

			if (contact is MasterTaskContact masterTaskContact)
			{
				masterTaskContact.Version = version;
			}

			await SaveContactAsync(contact);
			Logger.Info($"Project of '{contact.DisplayStyle.DisplayName}' rolled back to version '{version}'.");
		}

		/// <summary>
		/// Writes the new project bytes over the contact's project file, keeping the previous file
		/// (and version) in the rollback folder. A master task without a project file gets one in
		/// its project folder, and its version and download time are updated.
		/// </summary>
		public async Task<ITaskContact> UpdateTaskContactProjectAndVersionAsync(ITaskContact taskContactToUpdate, byte[] project, string? actualVersion = null)
		{
			ArgumentNullException.ThrowIfNull(taskContactToUpdate);
			ArgumentNullException.ThrowIfNull(project);

			if (taskContactToUpdate.Paths is not TaskContactPaths)
			{
				taskContactToUpdate.BuildPaths();
			}

			var paths = (TaskContactPaths)taskContactToUpdate.Paths;
			var masterTaskContact = taskContactToUpdate as MasterTaskContact;

			if (string.IsNullOrEmpty(taskContactToUpdate.ProjectFilename))
			{
				string name = masterTaskContact?.StoredMasterProjectName ?? taskContactToUpdate.DisplayStyle.DisplayName;
				taskContactToUpdate.ProjectFilename = _fileSystem.Path.Combine(paths.ProjectFolder, GetProjectFileName(name));
			}

			await _writeLock.WaitAsync();
			try
			{
				if (_fileSystem.File.Exists(taskContactToUpdate.ProjectFilename))
				{
					// Only the last replaced project is kept.
					if (_fileSystem.Directory.Exists(paths.RollbackFolder))
					{
						_fileSystem.Directory.Delete(paths.RollbackFolder, recursive: true);
					}

					_fileSystem.Directory.CreateDirectory(paths.RollbackFolder);
					_fileSystem.File.Copy(taskContactToUpdate.ProjectFilename,
						_fileSystem.Path.Combine(paths.RollbackFolder, _fileSystem.Path.GetFileName(taskContactToUpdate.ProjectFilename)));
					await _fileSystem.File.WriteAllTextAsync(_fileSystem.Path.Combine(paths.RollbackFolder, RollbackVersionFileName),
						masterTaskContact?.Version ?? string.Empty);
				}

				_fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(taskContactToUpdate.ProjectFilename)!);
				await _fileSystem.File.WriteAllBytesAsync(taskContactToUpdate.ProjectFilename, project);
			}
			finally
			{
				_writeLock.Release();
			}

			if (masterTaskContact is not null)
			{
				if (actualVersion is not null)
				{
					masterTaskContact.Version = actualVersion;
				}

				masterTaskContact.DownloadDateTime = DateTime.Now;
			}

			if (taskContactToUpdate is TaskContactBase { Status: TaskStatus.NoFileInMaster or TaskStatus.NotLoaded } taskContactBase)
			{
				taskContactBase.SetReadyStatus();
			}

			await SaveContactAsync(taskContactToUpdate);
			return taskContactToUpdate;
		}

		#endregion

		#region Adding

		/// <summary>
		/// Makes a master task contact from a master project: a unique name from
		/// <paramref name="projectName"/> (or the project's name), the project file written to the
		/// contact's project folder (status NoFileInMaster when the master sent none). A project
		/// already added through the same connection is refused.
		/// </summary>
		public async Task<MasterTaskContact> AddNewMasterTaskContactAsync(MasterTaskInfo masterTaskInfo, List<IContact> allContacts, string? projectName = null)
		{
			ArgumentNullException.ThrowIfNull(masterTaskInfo);
			allContacts ??= [];

			CheckLimitOrThrow(allContacts);

			if (allContacts.OfType<MasterTaskContact>().Any(x => x.MasterConnectionContactGuid == masterTaskInfo.MasterConnectionContactGuid
				&& x.StoredMasterProjectId == masterTaskInfo.ProjectId))
			{
				throw new InvalidOperationException($"The master project '{masterTaskInfo.ProjectName}' is already added.");
			}

			string name = string.IsNullOrWhiteSpace(projectName) ? masterTaskInfo.ProjectName : projectName;
			var contact = new MasterTaskContact
			{
				MasterConnectionContactGuid = masterTaskInfo.MasterConnectionContactGuid,
				MasterConnectionGuid = masterTaskInfo.MasterConnectionGuid,
				StoredMasterConnectionName = masterTaskInfo.MasterConnectionName ?? string.Empty,
				StoredMasterProjectId = masterTaskInfo.ProjectId,
				StoredMasterProjectName = masterTaskInfo.ProjectName ?? string.Empty,
				Version = masterTaskInfo.Version ?? string.Empty,
				DownloadDateTime = DateTime.Now
			};
			SetDefaultDisplayStyle(contact, name, allContacts);
			contact.BuildPaths();

			var paths = (TaskContactPaths)contact.Paths;
			contact.ProjectFilename = _fileSystem.Path.Combine(paths.ProjectFolder, GetProjectFileName(name));

			VerifyOrThrow(contact);
			CreateContactFolders(contact);

			if (masterTaskInfo.Project is { Length: > 0 } project)
			{
				await _fileSystem.File.WriteAllBytesAsync(contact.ProjectFilename, project);
			}
			else
			{
				contact.SetStatus(TaskStatus.NoFileInMaster);
			}

			await SaveContactAsync(contact);
			await UpdateLastMessageDateTimeAsync(contact);
			Logger.Info($"Master task contact '{contact.DisplayStyle.DisplayName}' added.");

			return contact;
		}

		/// <summary>
		/// Stores a new master connection: its name defaults to the master's host, made unique
		/// among <paramref name="allContacts"/>; the address must be an http or https URL.
		/// </summary>
		public async Task<MasterConnectionContact> AddNewMasterConnectionContactAsync(MasterConnectionContact masterConnectionContact, List<IContact> allContacts)
		{
			ArgumentNullException.ThrowIfNull(masterConnectionContact);
			allContacts ??= [];

			CheckLimitOrThrow(allContacts);

			if (allContacts.Any(x => x.Guid == masterConnectionContact.Guid))
			{
				throw new InvalidOperationException("The master connection is already in the contact list.");
			}

			masterConnectionContact.Address = masterConnectionContact.Address?.Trim() ?? string.Empty;
			string name = masterConnectionContact.DisplayStyle?.DisplayName ?? string.Empty;
			if (string.IsNullOrWhiteSpace(name))
			{
				name = Uri.TryCreate(masterConnectionContact.Address, UriKind.Absolute, out Uri? address) ? address.Host : "Master";
			}

			SetDefaultDisplayStyle(masterConnectionContact, name, allContacts);
			masterConnectionContact.BuildPaths();
			VerifyOrThrow(masterConnectionContact);

			await SaveContactAsync(masterConnectionContact);
			await UpdateLastMessageDateTimeAsync(masterConnectionContact);
			Logger.Info($"Master connection contact '{masterConnectionContact.DisplayStyle?.DisplayName}' added.");

			return masterConnectionContact;
		}

		/// <summary>
		/// Makes a local task contact for a .pixproj or .zip project that exists; the name comes from
		/// the file name, made unique. A project already added as a local task is refused.
		/// </summary>
		public async Task<LocalTaskContact> AddNewLocalTaskContactAsync(string projectFileName, List<IContact> allContacts)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(projectFileName);
			allContacts ??= [];

			CheckLimitOrThrow(allContacts);

			string fullPath = _fileSystem.Path.GetFullPath(projectFileName);
			if (!ProjectExtensions.Contains(_fileSystem.Path.GetExtension(fullPath), StringComparer.OrdinalIgnoreCase))
			{
				throw new ArgumentException($"'{fullPath}' is not a project (.pixproj or .zip).", nameof(projectFileName));
			}

			if (!_fileSystem.File.Exists(fullPath))
			{
				throw new FileNotFoundException("The project file does not exist.", fullPath);
			}

			if (allContacts.OfType<LocalTaskContact>().Any(x => string.Equals(x.ProjectFilename, fullPath, StringComparison.Ordinal)))
			{
				throw new InvalidOperationException($"The project '{fullPath}' is already added.");
			}

			var contact = new LocalTaskContact { ProjectFilename = fullPath };
			SetDefaultDisplayStyle(contact, _fileSystem.Path.GetFileNameWithoutExtension(fullPath), allContacts);
			contact.BuildPaths();
			VerifyOrThrow(contact);

			await SaveContactAsync(contact);
			await UpdateLastMessageDateTimeAsync(contact);
			Logger.Info($"Local task contact '{contact.DisplayStyle.DisplayName}' added for '{fullPath}'.");

			return contact;
		}

		/// <summary>
		/// Makes the contact of a remote task. A contact stored earlier for the same task and master
		/// (hidden from the list since) is taken back with its name and history.
		/// </summary>
		public async Task<MasterTaskImpactContact> AddNewMasterTaskImpactContactAsync(MasterTaskImpactInfo masterTaskImpactInfo, List<IContact> allContacts)
		{
			ArgumentNullException.ThrowIfNull(masterTaskImpactInfo);
			allContacts ??= [];

			if (allContacts.OfType<MasterTaskImpactContact>().Any(x => IsSameTask(x, masterTaskImpactInfo)))
			{
				throw new InvalidOperationException($"The remote task '{masterTaskImpactInfo.TaskName}' is already in the contact list.");
			}

			CheckLimitOrThrow(allContacts);

			MasterTaskImpactContact? contact = (await LoadContactsAsync<MasterTaskImpactContact>(MasterTaskImpactContact.ContactsFolderName))
				.FirstOrDefault(x => IsSameTask(x, masterTaskImpactInfo));

			if (contact is null)
			{
				contact = new MasterTaskImpactContact
				{
					MasterConnectionGuid = masterTaskImpactInfo.MasterGuid,
					IdInMaster = masterTaskImpactInfo.TaskId,
					TaskNameOnMaster = masterTaskImpactInfo.TaskName ?? string.Empty
				};
				SetDefaultDisplayStyle(contact, contact.TaskNameOnMaster, allContacts);
			}
			else if (allContacts.Any(x => string.Equals(x.DisplayStyle?.DisplayName, contact.DisplayStyle.DisplayName, StringComparison.OrdinalIgnoreCase)))
			{
				// The stored name was taken while the contact was hidden.
				contact.DisplayStyle.DisplayName = ContactHelper.GetDefaultUniqueDisplayName(contact.DisplayStyle.DisplayName, GetDisplayNames(allContacts));
			}

			contact.MasterIsFound = allContacts.OfType<MasterConnectionContact>().Any(x => x.Guid == contact.MasterConnectionGuid);
			contact.MasterTaskImpactStatus = masterTaskImpactInfo.Status;
			contact.BuildPaths();
			VerifyOrThrow(contact);

			await SaveContactAsync(contact);
			return contact;
		}

		#endregion

		#region Loading

		/// <summary>Loads the Runner's contact, making and storing it on first use.</summary>
		public async Task<RunnerContact> GetRunnerContact()
		{
			var contact = new RunnerContact();
			contact.BuildPaths();

			RunnerContact? stored = await ReadContactAsync<RunnerContact>(contact.Paths.ContactSettingsFilename);
			if (stored is not null && !string.IsNullOrWhiteSpace(stored.DisplayStyle?.DisplayName))
			{
				contact.DisplayStyle = stored.DisplayStyle;
				CreateContactFolders(contact);
				return contact;
			}

			contact.DisplayStyle = new ContactDisplayStyle { DisplayName = RunnerDisplayName, IconLetters = RunnerIconLetters };
			await SaveContactAsync(contact);

			return contact;
		}

		/// <summary>
		/// Loads the stored local tasks, master tasks, master connections and task impacts. They
		/// come from the least to the most recently active (by last message time), so inserting each
		/// in front of its equals leaves the most recent on top; past the limit the oldest are left
		/// out. A task's status is New before its first launch and Ready after (the launches refine
		/// it); NotLoaded (local) or NoFileInMaster (master) when its project file is missing.
		/// Unreadable settings files are logged and skipped.
		/// </summary>
		public async Task<List<IContact>> LoadRecentContactsAsync()
		{
			var contacts = new List<IContact>();
			contacts.AddRange(await LoadContactsAsync<LocalTaskContact>(LocalTaskContact.ContactsFolderName));
			contacts.AddRange(await LoadContactsAsync<MasterTaskContact>(MasterTaskContact.ContactsFolderName));
			contacts.AddRange(await LoadContactsAsync<MasterConnectionContact>(MasterConnectionContact.ContactsFolderName));
			contacts.AddRange(await LoadContactsAsync<MasterTaskImpactContact>(MasterTaskImpactContact.ContactsFolderName));

			foreach (TaskContactBase taskContact in contacts.OfType<TaskContactBase>())
			{
				SetLoadedTaskStatus(taskContact);
			}

			HashSet<Guid> connectionGuids = contacts.OfType<MasterConnectionContact>().Select(x => x.Guid).ToHashSet();
			foreach (MasterTaskImpactContact impactContact in contacts.OfType<MasterTaskImpactContact>())
			{
				impactContact.MasterIsFound = connectionGuids.Contains(impactContact.MasterConnectionGuid);
			}

			return contacts
				.Select(x => (Contact: x, LastMessage: GetLastMessageDateTime(x)))
				.OrderBy(x => x.LastMessage)
				.Select(x => x.Contact)
				.TakeLast(MaxContactsCount)
				.ToList();
		}

		/// <summary>
		/// Loads every stored task impact contact; for those already in <paramref name="existingContacts"/>
		/// the loaded instance is returned instead of a second copy.
		/// </summary>
		public async Task<List<MasterTaskImpactContact>> LoadRecentMasterTaskImpactContactsAsync(IEnumerable<IContact> existingContacts)
		{
			Dictionary<Guid, MasterTaskImpactContact> existing = (existingContacts ?? [])
				.OfType<MasterTaskImpactContact>()
				.GroupBy(x => x.Guid)
				.ToDictionary(x => x.Key, x => x.First());

			return (await LoadContactsAsync<MasterTaskImpactContact>(MasterTaskImpactContact.ContactsFolderName))
				.Select(x => existing.TryGetValue(x.Guid, out MasterTaskImpactContact? loaded) ? loaded : x)
				.ToList();
		}

		/// <summary>True when the settings file loads as a local task whose project file exists.</summary>
		public async Task<bool> CheckLocalTaskContactLoadingAsync(string contactSettingsFileName)
		{
			LocalTaskContact? contact = await ReadContactAsync<LocalTaskContact>(contactSettingsFileName);
			return contact is not null && _fileSystem.File.Exists(contact.ProjectFilename);
		}

		/// <summary>True when the settings file loads as a master task whose project file exists.</summary>
		public async Task<bool> CheckMasterTaskContactLoadingAsync(string masterTaskSettingsFilename)
		{
			MasterTaskContact? contact = await ReadContactAsync<MasterTaskContact>(masterTaskSettingsFilename);
			return contact is not null && _fileSystem.File.Exists(contact.ProjectFilename);
		}

		#endregion

		#region Editing

		/// <inheritdoc />
		public Task<LocalTaskContact> EditLocalTaskContactAsync(LocalTaskContact contactToEdit, string oldDisplayName)
		{
			return EditContactAsync(contactToEdit, oldDisplayName);
		}

		/// <inheritdoc />
		public Task<MasterConnectionContact> EditMasterConnectionContactAsync(MasterConnectionContact contactToEdit, string oldDisplayName)
		{
			return EditContactAsync(contactToEdit, oldDisplayName);
		}

		/// <inheritdoc />
		public Task<MasterTaskContact> EditMasterTaskContactAsync(MasterTaskContact contactToEdit, string oldDisplayName)
		{
			return EditContactAsync(contactToEdit, oldDisplayName);
		}

		/// <summary>Stores the task impact contact as it is now.</summary>
		public async Task UpdateMasterTaskImpactContactAsync(MasterTaskImpactContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			await SaveContactAsync(contact);
		}

		#endregion

		#region Checks

		/// <summary>
		/// Checks the name (present, within <see cref="ContactHelper.MaxContactDisplayNameLength"/>,
		/// matching <see cref="ContactHelper.ContactDisplayNameRegex"/>), the icon letters (optional,
		/// within the limit, letters and digits) and what the kind needs: a project file name for
		/// tasks, an http(s) address for master connections, text lengths for impacts and plug-ins.
		/// </summary>
		public bool VerifyContact(IContact contact)
		{
			if (contact?.DisplayStyle is null)
			{
				return false;
			}

			string name = contact.DisplayStyle.DisplayName;
			if (string.IsNullOrWhiteSpace(name)
				|| name.Length > ContactHelper.MaxContactDisplayNameLength
				|| !ContactHelper.ContactDisplayNameRegex.IsMatch(name))
			{
				return false;
			}

			string letters = contact.DisplayStyle.IconLetters;
			if (!string.IsNullOrEmpty(letters)
				&& (letters.Length > ContactHelper.MaxIconCharactersLength || !ContactHelper.ContactCharactersRegex.IsMatch(letters)))
			{
				return false;
			}

			return contact switch
			{
				ITaskContact task => !string.IsNullOrWhiteSpace(task.ProjectFilename),
				MasterConnectionContact connection => Uri.TryCreate(connection.Address, UriKind.Absolute, out Uri? address)
					&& (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps),
				MasterTaskImpactContact impact => (impact.Description?.Length ?? 0) <= ContactHelper.MaxContactDescriptionLength,
				CustomContact custom => (custom.Description?.Length ?? 0) <= ContactHelper.MaxContactDescriptionLength
					&& (custom.SelectedContactRepresentation?.Length ?? 0) <= ContactHelper.MaxRepresentationLength,
				_ => true
			};
		}

		/// <summary>True while <paramref name="contactsCount"/> is within the most contacts the list holds.</summary>
		public bool CheckContactsLimit(int contactsCount)
		{
			return contactsCount >= 0 && contactsCount <= MaxContactsCount;
		}

		#endregion

		#region Custom contacts

		/// <summary>Creates the custom-contacts folder if it is missing; false when that fails.</summary>
		public bool TryCreateCustomContactsFolder()
		{
			try
			{
				_fileSystem.Directory.CreateDirectory(ContactPaths.CustomContactsFolder);
				return true;
			}
			catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or NotSupportedException)
			{
				Logger.Error(exception, $"The custom contacts folder '{ContactPaths.CustomContactsFolder}' cannot be created.");
				return false;
			}
		}

		/// <summary>
		/// Creates one contact per public class derived from <see cref="CustomContact"/> in the
		/// assemblies (*.dll) of the custom-contacts folder. Each gets its stored init data (a new
		/// one is stored for a class met for the first time), the Runner's environment data, then
		/// Init and BuildPaths. Assemblies and classes that fail are logged and skipped.
		/// </summary>
		public async Task<List<CustomContact>> LoadAllCustomContactsAsync()
		{
			var contacts = new List<CustomContact>();
			if (!TryCreateCustomContactsFolder())
			{
				return contacts;
			}

			List<CustomContactInitData> storedInitData = await GetCustomContactsDataAsync();
			InstallPluginResolver();

			foreach (string assemblyFile in _fileSystem.Directory.EnumerateFiles(ContactPaths.CustomContactsFolder, "*.dll"))
			{
				foreach (Type type in GetCustomContactTypes(assemblyFile))
				{
					try
					{
						var contact = (CustomContact)Activator.CreateInstance(type)!;

						CustomContactInitData? initData = storedInitData.FirstOrDefault(x => x.StoredUniqueObjectName == contact.StoredUniqueObjectName);
						bool isNew = initData is null;
						initData ??= new CustomContactInitData { StoredUniqueObjectName = contact.StoredUniqueObjectName };

						contact.SetInitData(initData);
						contact.FillEnvironmentData(this, CustomContactEnvironmentData.GetInstance());
						contact.Init();
						contact.BuildPaths();

						if (isNew)
						{
							await SaveContactAsync(contact);
							storedInitData.Add(initData);
						}

						contacts.Add(contact);
					}
					catch (Exception exception)
					{
						Logger.Error(exception, $"Custom contact '{type.FullName}' from '{assemblyFile}' could not be created.");
					}
				}
			}

			_customContacts = contacts;
			return contacts;
		}

		/// <summary>The stored init data of all custom contacts met so far.</summary>
		public async Task<List<CustomContactInitData>> GetCustomContactsDataAsync()
		{
			var result = new List<CustomContactInitData>();
			foreach (string settingsFile in EnumerateSettingsFiles(CustomContact.ContactsFolderName))
			{
				CustomContactInitData? initData = await ReadContactAsync<CustomContactInitData>(settingsFile);
				if (initData is not null && initData.Guid != Guid.Empty && !string.IsNullOrEmpty(initData.StoredUniqueObjectName))
				{
					result.Add(initData);
				}
			}

			return result;
		}

		#endregion

		#region Helpers

		/// <summary>The contact's paths, built first if they are not yet.</summary>
		private static ContactPaths GetPaths(IContact contact)
		{
			if (contact.Paths is null)
			{
				contact.BuildPaths();
			}

			return contact.Paths!;
		}

		private static bool IsSameTask(MasterTaskImpactContact contact, MasterTaskImpactInfo info)
		{
			return contact.IdInMaster == info.TaskId && contact.MasterConnectionGuid == info.MasterGuid;
		}

		private static List<string> GetDisplayNames(IEnumerable<IContact> contacts)
		{
			return contacts
				.Select(x => x.DisplayStyle?.DisplayName)
				.Where(x => !string.IsNullOrEmpty(x))
				.Select(x => x!)
				.ToList();
		}

		/// <summary>A unique name from <paramref name="name"/>; icon letters from the name when the contact has none.</summary>
		private static void SetDefaultDisplayStyle(IContact contact, string? name, IEnumerable<IContact> allContacts)
		{
			contact.DisplayStyle ??= new ContactDisplayStyle();
			contact.DisplayStyle.DisplayName = ContactHelper.GetDefaultUniqueDisplayName(name ?? string.Empty, GetDisplayNames(allContacts));

			if (string.IsNullOrWhiteSpace(contact.DisplayStyle.IconLetters))
			{
				contact.DisplayStyle.IconLetters = GetDefaultIconLetters(contact.DisplayStyle.DisplayName);
			}
		}

		/// <summary>First letter or digit of the first two words, upper-cased.</summary>
		private static string GetDefaultIconLetters(string displayName)
		{
			return string.Concat(displayName
				.Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Select(word => word.FirstOrDefault(char.IsLetterOrDigit))
				.Where(c => c != default)
				.Take(ContactHelper.MaxIconCharactersLength)
				.Select(char.ToUpperInvariant));
		}

		/// <summary>A file name for a downloaded project: the name without invalid characters, as .zip.</summary>
		private string GetProjectFileName(string name)
		{
			char[] invalid = _fileSystem.Path.GetInvalidFileNameChars();
			string fileName = new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
			if (string.IsNullOrEmpty(fileName))
			{
				fileName = "project";
			}

			return _fileSystem.Path.GetExtension(fileName).Equals(".zip", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".zip";
		}

		private void CheckLimitOrThrow(ICollection<IContact> allContacts)
		{
			if (!CheckContactsLimit(allContacts.Count + 1))
			{
				throw new InvalidOperationException($"The contact list holds at most {MaxContactsCount} contacts.");
			}
		}

		private void VerifyOrThrow(IContact contact)
		{
			if (!VerifyContact(contact))
			{
				throw new ArgumentException($"The contact '{contact.DisplayStyle?.DisplayName}' has an invalid name, icon letters or settings.");
			}
		}

		/// <summary>
		/// Checks the edited contact, refuses a new name another stored contact has, and stores it.
		/// The folder is named by the Guid, so a rename moves nothing.
		/// </summary>
		private async Task<T> EditContactAsync<T>(T contactToEdit, string? oldDisplayName)
			where T : class, IContact
		{
			ArgumentNullException.ThrowIfNull(contactToEdit);

			contactToEdit.DisplayStyle ??= new ContactDisplayStyle();
			contactToEdit.DisplayStyle.DisplayName = contactToEdit.DisplayStyle.DisplayName.Trim();
			VerifyOrThrow(contactToEdit);

			string newName = contactToEdit.DisplayStyle.DisplayName;
			if (!string.Equals(newName, oldDisplayName, StringComparison.Ordinal))
			{
				List<string> otherNames = await GetStoredDisplayNamesAsync(contactToEdit.Guid);
				if (otherNames.Contains(newName, StringComparer.OrdinalIgnoreCase))
				{
					throw new InvalidOperationException($"The name '{newName}' is already in use.");
				}
			}

			contactToEdit.BuildPaths();
			await SaveContactAsync(contactToEdit);
			Logger.Info($"Contact '{oldDisplayName}' saved as '{newName}'.");

			return contactToEdit;
		}

		/// <summary>Names of the stored contacts, the Runner and the loaded plug-in contacts, but the one given.</summary>
		private async Task<List<string>> GetStoredDisplayNamesAsync(Guid exceptGuid)
		{
			var names = new List<string> { (await GetRunnerContact()).DisplayStyle.DisplayName };

			string[] folders =
			[
				LocalTaskContact.ContactsFolderName, MasterTaskContact.ContactsFolderName,
				MasterConnectionContact.ContactsFolderName, MasterTaskImpactContact.ContactsFolderName
			];

			foreach (string settingsFile in folders.SelectMany(EnumerateSettingsFiles))
			{
				try
				{
					JObject stored = JObject.Parse(await _fileSystem.File.ReadAllTextAsync(settingsFile));
					if (stored.Value<string>(nameof(IContact.Guid)) is { } guid && Guid.TryParse(guid, out Guid parsed) && parsed == exceptGuid)
					{
						continue;
					}

					if (stored.SelectToken($"{nameof(IContact.DisplayStyle)}.{nameof(ContactDisplayStyle.DisplayName)}")?.Value<string>() is { Length: > 0 } name)
					{
						names.Add(name);
					}
				}
				catch (JsonException exception)
				{
					Logger.Warn(exception, $"Contact settings '{settingsFile}' could not be read.");
				}
			}

			names.AddRange(_customContacts.Where(x => x.Guid != exceptGuid).Select(x => x.DisplayStyle.DisplayName));
			return names;
		}

		private IEnumerable<string> EnumerateSettingsFiles(string kindFolderName)
		{
			string kindFolder = _fileSystem.Path.Combine(ContactPaths.DataFolder, ContactsFolderName, kindFolderName);
			if (!_fileSystem.Directory.Exists(kindFolder))
			{
				return [];
			}

			return _fileSystem.Directory
				.EnumerateDirectories(kindFolder)
				.Select(folder => _fileSystem.Path.Combine(folder, ContactPaths.SettingsFileName))
				.Where(_fileSystem.File.Exists)
				.ToList();
		}

		/// <summary>Loads the contacts of one kind, with their paths built.</summary>
		private async Task<List<T>> LoadContactsAsync<T>(string kindFolderName)
			where T : class, IContact
		{
			var contacts = new List<T>();
			foreach (string settingsFile in EnumerateSettingsFiles(kindFolderName))
			{
				T? contact = await ReadContactAsync<T>(settingsFile);
				if (contact is null)
				{
					continue;
				}

				contact.BuildPaths();
				contacts.Add(contact);
			}

			return contacts;
		}

		/// <summary>Reads a settings file; null (and a log entry) when it is missing or unreadable.</summary>
		private async Task<T?> ReadContactAsync<T>(string settingsFile)
			where T : class
		{
			if (string.IsNullOrWhiteSpace(settingsFile) || !_fileSystem.File.Exists(settingsFile))
			{
				return null;
			}

			try
			{
				return JsonConvert.DeserializeObject<T>(await _fileSystem.File.ReadAllTextAsync(settingsFile), SerializerSettings);
			}
			catch (Exception exception) when (exception is JsonException or IOException)
			{
				Logger.Error(exception, $"Contact settings '{settingsFile}' could not be read.");
				return null;
			}
		}

		/// <summary>Writes through a temporary file, so a failed write leaves the old file whole.</summary>
		private async Task WriteTextAsync(string file, string text)
		{
			await _writeLock.WaitAsync();
			try
			{
				_fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(file)!);

				string temporaryFile = file + ".tmp";
				await _fileSystem.File.WriteAllTextAsync(temporaryFile, text);
				_fileSystem.File.Move(temporaryFile, file, overwrite: true);
			}
			finally
			{
				_writeLock.Release();
			}
		}

		private void CreateContactFolders(IContact contact)
		{
			_fileSystem.Directory.CreateDirectory(contact.Paths.ContactPath);
			_fileSystem.Directory.CreateDirectory(contact.Paths.HistoryFolder);

			if (contact.Paths is TaskContactPaths taskPaths)
			{
				_fileSystem.Directory.CreateDirectory(taskPaths.LaunchesFolder);
				_fileSystem.Directory.CreateDirectory(taskPaths.ProjectFolder);
			}
		}

		private void SetLoadedTaskStatus(TaskContactBase taskContact)
		{
			var paths = (TaskContactPaths)taskContact.Paths;

			if (!_fileSystem.File.Exists(taskContact.ProjectFilename))
			{
				taskContact.SetStatus(taskContact is MasterTaskContact ? TaskStatus.NoFileInMaster : TaskStatus.NotLoaded);
				return;
			}

			bool hasLaunches = _fileSystem.Directory.Exists(paths.LaunchesFolder)
				&& _fileSystem.Directory.EnumerateFiles(paths.LaunchesFolder).Any();

			taskContact.SetStatus(hasLaunches ? TaskStatus.Ready : TaskStatus.New);
		}

		/// <summary>The stored last message time, else the settings file's last write time.</summary>
		private DateTime GetLastMessageDateTime(IContact contact)
		{
			string file = _fileSystem.Path.Combine(contact.Paths.ContactPath, LastMessageFileName);
			if (_fileSystem.File.Exists(file)
				&& DateTime.TryParse(_fileSystem.File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime lastMessage))
			{
				return lastMessage.ToUniversalTime();
			}

			return _fileSystem.File.Exists(contact.Paths.ContactSettingsFilename)
				? _fileSystem.File.GetLastWriteTimeUtc(contact.Paths.ContactSettingsFilename)
				: DateTime.MinValue;
		}

		private TaskContactPaths GetRollbackPathsOrThrow(IContact contact)
		{
			if (contact is not ITaskContact taskContact || GetRollbackProjectFile(taskContact) is null)
			{
				throw new InvalidOperationException($"The contact '{contact?.DisplayStyle?.DisplayName}' has no project to roll back to.");
			}

			return (TaskContactPaths)taskContact.Paths;
		}

		/// <summary>The project file in the rollback folder, or null.</summary>
		private string? GetRollbackProjectFile(ITaskContact taskContact)
		{
			if (taskContact.Paths is not TaskContactPaths)
			{
				taskContact.BuildPaths();
			}

			var paths = (TaskContactPaths)taskContact.Paths;
			if (!_fileSystem.Directory.Exists(paths.RollbackFolder))
			{
				return null;
			}

			return _fileSystem.Directory
				.EnumerateFiles(paths.RollbackFolder)
				.FirstOrDefault(file => !string.Equals(_fileSystem.Path.GetFileName(file), RollbackVersionFileName, StringComparison.Ordinal));
		}

		/// <summary>Public classes derived from <see cref="CustomContact"/> with a parameterless constructor.</summary>
		private IEnumerable<Type> GetCustomContactTypes(string assemblyFile)
		{
			Type[] types;
			try
			{
				Assembly assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(_fileSystem.Path.GetFullPath(assemblyFile));
				types = assembly.GetExportedTypes();
			}
			catch (ReflectionTypeLoadException exception)
			{
				types = exception.Types.Where(x => x is not null).Select(x => x!).ToArray();
			}
			catch (Exception exception) when (exception is BadImageFormatException or FileLoadException or FileNotFoundException or NotSupportedException)
			{
				Logger.Warn(exception, $"'{assemblyFile}' is not a custom contacts assembly.");
				return [];
			}

			return types.Where(x => x.IsClass && !x.IsAbstract && typeof(CustomContact).IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) is not null);
		}

		/// <summary>Lets plug-ins find the assemblies they depend on in the custom-contacts folder.</summary>
		private static void InstallPluginResolver()
		{
			if (Interlocked.Exchange(ref _pluginResolverInstalled, 1) == 1)
			{
				return;
			}

			AssemblyLoadContext.Default.Resolving += (context, name) =>
			{
				string candidate = Path.Combine(ContactPaths.CustomContactsFolder, name.Name + ".dll");
				return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
			};
		}

		#endregion
	}
}
