using EvvivioRpa.MasterConnection.MasterConnectors;
using EvvivioRpa.MasterConnection.QueueHost;
using System.ComponentModel;

namespace Runner.Core.Services
{
  /// <summary>
  /// Интерфейс сервиса соединений мастера и хоста очередей
  /// </summary>
  public interface IRunnerConnectionsService : INotifyPropertyChanged
  {
    /// <summary>
    /// Коннектор мастера, отвечает за работу с http запросами в мастер
    /// </summary>
    MasterConnector MasterConnector { get; }

    /// <summary>
    /// Подключение к хабу очередей
    /// </summary>
    IQueueHubConnection QueueConnection { get; }

    /// <summary>
    /// Создать в сервисе коннектор до мастера
    /// </summary>
    /// <param name="uri">адрес мастера</param>
    /// <param name="login">логин</param>
    /// <param name="password">пароль</param>
    void CreateMasterConnector(string uri, string login, string password);
  }
}
