using Runner.Core.Contacts;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Runner;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace Runner.Core.Services
{
  /// <summary>
  /// Persists and reloads the contacts shown in the contact list: local tasks, server tasks, server
  /// connections, impact contacts and custom contacts.
  /// </summary>
  public interface IContactService
  {
    Task SaveContactAsync(IContact contactToSave);

    /// <summary>
    /// Paired with HasRollback; check that first before asking for the version or rolling back.
    /// </summary>
    string GetRollbackVersion(IContact contact);

    Task RollbackProjectAsync(IContact contact);

    bool HasRollback(IContact contact);

    /// <summary>
    /// The list of all contacts is passed in so the new contact can be checked against the ones
    /// already present.
    /// </summary>
    Task<MasterTaskContact> AddNewMasterTaskContactAsync(MasterTaskInfo masterTaskInfo, List<IContact> allContacts, string projectName = null);

    /// <summary>
    /// Replaces the project bytes of the contact; when no version is given, the version argument
    /// stays null.
    /// </summary>
    Task<ITaskContact> UpdateTaskContactProjectAndVersionAsync(ITaskContact taskContactToUpdate, byte[] project, string actualVersion = null);

    /// <summary>
    /// Добавляет новый MasterConnectionContact после этого проверяет его загружаемость.
    /// </summary>
    Task<MasterConnectionContact> AddNewMasterConnectionContactAsync(MasterConnectionContact masterConnectionContact, List<IContact> allContacts);

    /// <summary>
    /// Builds a local task contact from a project file and checks it against the contacts already
    /// present.
    /// </summary>
    Task<LocalTaskContact> AddNewLocalTaskContactAsync(string projectFileName, List<IContact> allContacts);

    /// <summary>
    /// Returns the contact that stands for the runner itself.
    /// </summary>
    Task<RunnerContact> GetRunnerContact();

    /// <summary>
    /// Редактирует настройки для уже существующего контакта
    /// </summary>
    /// <param name="contactToEdit">Отредактированный контакт</param>
    /// <param name="oldDisplayName">Старое имя контакта</param>
    /// <returns>Контакт из локальной загрузки</returns>
    Task<LocalTaskContact> EditLocalTaskContactAsync(LocalTaskContact contactToEdit, string oldDisplayName);

    /// <summary>
    /// Редактирует настройки для уже существующего контакта
    /// </summary>
    /// <param name="contactToEdit">Отредактированный контакт</param>
    /// <param name="oldDisplayName">Старое имя контакта</param>
    Task<MasterConnectionContact> EditMasterConnectionContactAsync(MasterConnectionContact contactToEdit, string oldDisplayName);

    /// <summary>
    /// Редактирует настройки для уже существующего контакта
    /// </summary>
    /// <param name="contactToEdit">Отредактированный контакт</param>
    /// <param name="oldDisplayName">Старое имя контакта</param>
    Task<MasterTaskContact> EditMasterTaskContactAsync(MasterTaskContact contactToEdit, string oldDisplayName);

    /// <summary>
    /// Загружает MasterTaskContacts с MasterConnectionContacts
    /// </summary>
    /// <returns>Полностью загруженные контакты</returns>
    Task<List<IContact>> LoadRecentContactsAsync();

    /// <summary>
    /// Удаляет контакт и обновляет список контактов
    /// </summary>
    /// <param name="contact">Контакт для удаления</param>
    Task RemoveContactAsync(IContact contact);

    /// <summary>
    /// Refreshes the time of the contact's last message, which the contact list can be ordered by.
    /// </summary>
    Task UpdateLastMessageDateTimeAsync(IContact contact);

    /// <summary>
    /// Проверяет возможность загрузки контакта.
    /// </summary>
    /// <param name="contactSettingsFileName">Путь до файла с контактом</param>
    Task<bool> CheckLocalTaskContactLoadingAsync(string contactSettingsFileName);

    /// <summary>
    /// Проверяет возможность загрузки MasterTask.
    /// </summary>
    Task<bool> CheckMasterTaskContactLoadingAsync(string masterTaskSettingsFilename);

    /// <summary>
    /// Returns whether the contact passes the checks needed before it is added or shown.
    /// </summary>
    bool VerifyContact(IContact contact);

    /// <summary>
    /// Метод, проверяющий максимально возможное количество контактов
    /// </summary>
    /// <param name="contactsCount">Количество контактов</param>
    /// <returns> Корректное ли количество контактов для отображения</returns>
    bool CheckContactsLimit(int contactsCount);

    /// <summary>
    /// Загружает все типовые контакты
    /// </summary>
    /// <returns>Список созданных/загруженных контактов</returns>
    Task<List<CustomContact>> LoadAllCustomContactsAsync();

    /// <summary>
    /// Составляет список элементов инициализации для пользовательских контактов
    /// </summary>
    /// <returns>Список элементов инициализации</returns>
    Task<List<CustomContactInitData>> GetCustomContactsDataAsync();

    /// <summary>
    /// Создаем папку для пользовательских контактов.
    /// </summary>
    /// <returns>Возвращает результат создания папки для пользовательских контактов</returns>
    bool TryCreateCustomContactsFolder();

    /// <summary>
    /// Like the other Add methods, it takes all current contacts so the new impact contact can be
    /// checked against them.
    /// </summary>
    Task<MasterTaskImpactContact> AddNewMasterTaskImpactContactAsync(MasterTaskImpactInfo masterTaskImpactInfo, List<IContact> allContacts);

    Task UpdateMasterTaskImpactContactAsync(MasterTaskImpactContact contact);
    
    /// <summary>
    /// The contacts already loaded are passed in so that impact contacts are not loaded twice.
    /// </summary>
    Task<List<MasterTaskImpactContact>> LoadRecentMasterTaskImpactContactsAsync(IEnumerable<IContact> existingContacts);
  }
}
