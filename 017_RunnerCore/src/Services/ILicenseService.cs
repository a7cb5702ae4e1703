using Runner.Core.Contacts;
using Runner.Core.Contacts.Tasks;
using System.Threading.Tasks;

namespace Runner.Core.Services
{
  /// <summary>
  /// MasterConnected tells whether licences can be requested from the server pool; otherwise only a
  /// local licence file can be used.
  /// </summary>
  public interface ILicenseService
  {
    /// <summary>
    /// Проверяет наличия файла с лицензией по относительному пути
    /// </summary>
    bool HaveLocalLicense { get; }

    /// <summary>
    /// The meaning of the GetLicense result depends on this flag: a path or null in local mode, a
    /// path, an empty string or null through the server.
    /// </summary>
    bool MasterConnected { get; }

    /// <summary>
    /// Запрашивает лицензию у мастера.
    /// При запросе локальной лицензии возвращается путь до файла, если файла нет, то null.
    /// При запросе лицензии через мастер возвращается путь до лицензии, если лицензий свободных нет - то "", если отказ - то null.
    /// </summary>
    Task<string> GetLicense(ITaskContact contact);

    /// <summary>
    /// Высвобождает лицензию из пула мастера, если был получен доступ.
    /// </summary>
    Task ReleaseLicense(ITaskContact contact);
  }
}
