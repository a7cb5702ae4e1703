using Robot.Core;
using Runner.Core.Models.Parameters;
using Splat;
using System;
using System.Threading.Tasks;

namespace Runner.Core.Services
{
  /// <summary>
  /// Handles project parameters stored in the contact folder and builds the parameter string passed
  /// to the robot at launch.
  /// </summary>
  public interface IParameterService
  {
    /// <summary>
    /// Рассчитывает выражение и возвращает результат в виде даты и времени.
    /// Из полученного результата выделяется только дата. Предусмотрена возможность указания указывать $d() в качестве тега для выражения.
    /// Например:
    /// - Режим 'Автодата': выбранная дата и введённое в поле Составное выражение 'Фраза' + $d('YYYY.MM.DD'), результатом выполнения данного метода будет дата 'Фраза' + текущая дата;
    /// - Режим 'Диапазон дат': выбранная дата и введённое в поле Составное выражение '$d('YYYY.MM.DD')', результатом выполнения данного метода будет полученная при вычислении даты.
    /// </summary>
    /// <param name="expression"> Выражение для вычисления. </param>
    /// <returns> Дата, полученная при вычислении выражения.</returns>
    Task<DateTime> GetDateTimeFromExpressionAsync(string expression);

    /// <summary>
    /// Устанавливает значение по умолчанию для всех параметров из выбранной коллекции параметров.
    /// </summary>
    /// <param name="parametersProject"> Коллекция, параметры которой необходимо проинициализировать значениям по умолчанию, или загрузить ранее подобранные значения параметров из памяти. </param>
    /// <returns> Инициализированная коллекция значений по умолчанию. </returns>
    ProjectParameters InitDefaultValues(ProjectParameters parametersProject);

    /// <summary>
    /// Формирует строку ключ:значение для передачи в Робот при запуске.
    /// Добавлена проверка на наличие ключей с заразервированными именами:
    /// * RobotTokenUri
    /// * RobotRequestToken
    /// * RobotReportTokenUri
    /// * RobotLaunchId
    /// </summary>
    /// <param name="contactFolderPath"> Папка текущего контакта. </param>
    /// <returns> Строка ключ:значение для передачи в Робот при запуске. </returns>
    Task<string> GetParameterStringForRobotAsync(string contactFolderPath);

    /// <summary>
    /// Проверяет наличие параметров в проекте.
    /// </summary>
    /// <param name="contactFolderPath">Папка текущего контакта.</param>
    bool ProjectHasParameter(string contactFolderPath);

    /// <summary>
    /// Загружает параметры из проекта.
    /// </summary>
    /// <param name="contactFolderPath">Папка текущего контакта.</param>
    /// <param name="collectionName"> Конкретная коллекция, которую нужно загружать. Если параметр не указан, то выбирается первая доступная. </param>
    Task<ProjectParameters> LoadParametersAsync(string contactFolderPath, string collectionName = null);

    /// <summary>
    /// Загружает параметры из проекта.
    /// </summary>
    /// <param name="contactFolderPath">Папка текущего контакта.</param>
    /// <param name="collectionName"> Конкретная коллекция, которую нужно загружать. Если параметр не указан, то выбирается первая доступная. </param>
    ProjectParameters LoadParameters(string contactFolderPath, string collectionName = null);

    /// <summary>
    /// Сохраняет текущие параметры в папку проекта.
    /// </summary>
    /// <param name="contactFolderPath"> Папка текущего контакта. </param>
    /// <param name="projectParameters"> Параметры, хранимые в данный момент. </param>
    /// <param name="collectionName"> Конкретная коллекция, которую нужно сохранить. Если параметр не указан, то выбирается первая доступная. </param>
    void SaveParameters(string contactFolderPath, ProjectParameters projectParameters, string collectionName = null);

    /// <summary>
    /// Сохраняет текущие параметры в папку проекта.
    /// </summary>
    /// <param name="contactFolderPath"> Папка текущего контакта. </param>
    /// <param name="projectParameters"> Параметры, хранимые в данный момент. </param>
    /// <param name="collectionName"> Конкретная коллекция, которую нужно сохранить. Если параметр не указан, то выбирается первая доступная. </param>
    /// <param name="force"> Флаг принудительного сохранения параметров, даже если значения параметров не были изменены  </param>
    Task SaveParametersAsync(string contactFolderPath, ProjectParameters projectParameters, string collectionName = null, bool force = false);

    /// <summary>
    /// Reads parameters straight from a project file rather than from the contact folder.
    /// </summary>
    Task<ProjectParameters> ReadParametrsFromProjectAsync(string projectPath);
  }
}
