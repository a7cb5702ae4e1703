using Runner.Core.Contacts;
using Runner.Core.Contacts.Tasks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.Content;

namespace Runner.Core.Services
{
  /// <summary>
  /// Reads and writes each contact's message history and robot logs; history is loaded in portions
  /// rather than all at once.
  /// </summary>
  public interface IHistoryService
  {
    /// <summary>
    /// Number of messages or time span read by one call to LoadMessageHistoryAsync.
    /// </summary>
    int MessagesPortion { get; }

    /// <summary>
    /// Возвращает дату и время последнего отправленного сообшения.
    /// </summary>
    /// <param name="contact"> Контакт, в котором требуется определить время последнего сообщения. </param>
    DateTime GetLastMessageDate(IContact contact);

    /// <summary>
    /// Rewrites the stored history of the contact in place.
    /// </summary>
    Task EditHistoryAsync(IContact contact);

    /// <summary>
    ///  Найти логи в файле конкретного запуска(в указанной дате) и преобразовать их в юнит-тесты для TestGenerator'а.
    /// </summary>
    /// <param name="launchId"> Id запуска, для которого ищем сообщение логов. </param>
    /// <param name="messageDateTime"> Дата и время, когда было создано нужное сообщение с логами. </param>
    /// <param name="contact"> Контакт Запуска, для которого делается генерация. </param>
    Task<List<IContent>> LoadRobotLaunchLogsAsync(Guid launchId, DateTime messageDateTime, ITaskContact contact);

    /// <summary>
    /// Возвращает сообщения контакта за последнюю порцию времени.
    /// </summary>
    /// <param name="contact"> Контакт, для которого требуется загрузить историю сообщений. </param>
    Task<List<IMessage>> LoadMessageHistoryAsync(IContact contact);

    /// <summary>
    /// Удаляет историю сообщений определённого контакта.
    /// </summary>
    /// <param name="pathToContactHistory"> Путь к истории для удаления сообщений. </param>
    Task RemoveHistoryAsync(string pathToContactHistory);

    /// <summary>
    /// Сохраняет сообщение в папку сообщений контакта.
    /// </summary>
    /// <param name="contact"> Контакт, под которым необходимо сохранить сообщение. </param>
    /// <param name="message"> Сообщение для сохранения. </param>
    Task WriteMessage(IContact contact, IMessage message);

    /// <summary>
    /// Сохраняет содержимое сообщений контакта.
    /// </summary>
    /// <param name="contact"> Контакт, под которым необходимо сохранить содержимое. </param>
    /// <param name="content"> Содержимое сообщения для сохранения. </param>
    Task WriteContent(IContact contact, IContent content);

    /// <summary>
    /// Сохраняет содержимое сообщений контакта в папку с логами роботов.
    /// </summary>
    /// <param name="contact"> Контакт, под которым необходимо сохранить содержимое. </param>
    /// <param name="content"> Содержимое сообщения для сохранения. </param>
    Task WriteRobotLogContent(IContact contact, IContent content);

    /// <summary>
    /// Lets the chat tell whether older portions of history are still left to load.
    /// </summary>
    Task<DateTime> GetFirstMessageDate(IContact contact);
  }
}
