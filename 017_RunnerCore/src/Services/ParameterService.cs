/*
 * Reads script parameters from a project folder or .zip by loading its pipeline and the main
 * script file. Each parameter is tagged with flags and its default expression is checked: DateTime
 * and string defaults are run as C# scripts, int and double defaults are parsed. Only supported,
 * non-output parameters are kept. Parameters are stored as a collection object in a JSON file
 * inside a contact folder; async loads migrate that file first, and saves merge into whatever the
 * file already holds. GetParameterStringForRobotAsync renders the stored default collection as a
 * brace-wrapped "name":value list, using per-type placeholders and escaping. Named collections are
 * not supported on either the read or the write path.
 */
using System.Collections;
using System.Globalization;
using System.IO.Abstractions;
using BR.Enums;
using BR.Logic;
using BR.Logic.Savers;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Newtonsoft.Json;
using Evvivio.Common;
using EvvivioRpa.MasterConnection;
using Runner.Core.Extensions;
using Runner.Core.Localization;
using Runner.Core.Migrations;
using Runner.Core.Models.Parameters;
using Runner.Core.Util;

namespace Runner.Core.Services;

public sealed class ParameterService : IParameterService
{
    #region Constants

    /// <summary>
    /// Every load, save and existence check joins this name to the contact folder, so each folder
    /// holds exactly one parameters file.
    /// </summary>
    private const string ParametersSettingFilename = "parameters.json";

    #endregion

    #region Private fields

    private readonly IFileSystem  _fileSystem;
    private readonly IContactMigrator _contactMigrator;

    /// <summary>
    /// Returned by GetDateTimeFromExpressionAsync when the expression is null or empty: day 2 of
    /// month 1, year 1, midnight UTC. GetSignValueAsync uses DateTime.MinValue instead when a date
    /// part is missing.
    /// </summary>
    private readonly DateTime _dateTimeMinValue = new(1, 1, 2, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// In ReadParametrsFromProjectAsync, parameters of any other type are still read and validated,
    /// but they are never added to the result.
    /// </summary>
    private readonly List<Type> _aviableTypes =
    [
        typeof(string),
        typeof(FilePath),
        typeof(DirectoryPath),
        typeof(int),
        typeof(double),
        typeof(bool),
        typeof(DateTime)
    ];

    #endregion

    #region Constructor

    public ParameterService(IFileSystem fileSystem, IContactMigrator contactMigrator)
    {
        _fileSystem = fileSystem;
        _contactMigrator = contactMigrator;
    }

    #endregion

    #region Methods

    #region Public methods

    /// <summary>
    /// Read parameters from project in projectPath.
    /// </summary>
    /// <param Name="projectPath">Path to contact.</param>
    /// <returns>Project parameters.</returns>
    public async Task<ProjectParameters> ReadParametrsFromProjectAsync(string projectPath)
    {
        // ScriptParameters starts as an empty list, so callers get a non-null list even when
        // reading fails inside the try block below.
        var parametersProject = new ProjectParameters
        {
            ScriptParameters = new List<ScriptParameter>()
        };

        var pathToDecompressDirectory = projectPath;
        // The comparison is exact and case-sensitive, so only a ".zip" extension is unpacked to a
        // temporary path. Any other path is used directly as the project directory.
        if(_fileSystem.Path.GetExtension(projectPath) == ".zip")
        {
            pathToDecompressDirectory = UnzipExtension.UnzipProjectAndGetTempPath(_fileSystem, projectPath);
        }

        var projectLoader = new FileSaver(pathToDecompressDirectory);
        Exception? lastException = null;
        // ReadProject reports failure through the ref argument instead of throwing. It is rethrown
        // here, before the try block, so a load failure reaches the caller instead of becoming
        // HasError.
        var pipeline = projectLoader.ReadProject(ref lastException);
        if (lastException != null)
        {
            throw lastException;
        }
        
        // The main file's Path is relative to the parent of the project directory. A path with no
        // parent gives null or empty, which throws IOException to the caller.
        var tempPathForProjectLoader = _fileSystem.Path.GetDirectoryName(pathToDecompressDirectory);
        if (string.IsNullOrEmpty(tempPathForProjectLoader))
        {
            throw new IOException();
        }

        try
        {
            // The file flagged IsMain is preferred, with the first file as a fallback. With no
            // files the result is null, and the IOException below is caught by the outer catch and
            // reported as HasError.
            var mainFilePaths = pipeline
                .Files
                .Find(x => x.IsMain)
                ?.Path ?? pipeline?.Files.FirstOrDefault()?.Path;

            if (string.IsNullOrEmpty(mainFilePaths))
            {
                throw new IOException();
            }

            var filePath = _fileSystem.Path.Combine(tempPathForProjectLoader, mainFilePaths);

            // Only the main file's parameters are read; each resulting ScriptParameter records
            // that file's relative path in ScriptFilePath.
            List<Parameter> scriptParameters = projectLoader.ReadParametersFromFile(filePath);

            foreach (var item in scriptParameters)
            {
                var newParameter = new ScriptParameter()
                {
                    Parameter = item,
                    ScriptFilePath = mainFilePaths,
                    Flags = ScriptParameterType.None,
                    Value = item.DefaultValueExpression?.ToString()
                };

                // This overwrites the None set in the initializer. The type-specific bits are
                // OR-ed onto RunnerType afterwards.
                newParameter.Flags = item.RunnerType;

                // Expression parameters skip the Boolean, FilePath and FolderPath flags, but they
                // still go through the value checks on the next call.
                if (item.RunnerType != ScriptParameterType.Expression)
                {
                    InitializeParameter(item, newParameter);
                }

                // This may set HasError for an invalid DateTime, int or double default. The loop
                // continues, so later parameters are still read.
                await InitializeValueParamsAsync(parametersProject, item, newParameter);

                try
                {
                    if (item.Type == typeof(FilePath) || item.Type == typeof(DirectoryPath) || item.Type == typeof(string))
                    {
                        // The result is discarded. The call runs only so that a default that fails
                        // to compile, throws, or does not yield a string marks the error. An empty
                        // default returns without running any script.
                        await GetStringFromExpressionAsync(item.DefaultValueExpression);
                    }
                }
                catch
                {
                    parametersProject.HasError = true;
                    parametersProject.ErrorMessage = Resources.ParameterWindow_InvalidParameterMessage;
                }

                // Output parameters are dropped even when their type is in the supported list.
                if (_aviableTypes.Contains(newParameter.Parameter.Type) && newParameter.Parameter.RunnerType != ScriptParameterType.Output)
                {
                    parametersProject.ScriptParameters.Add(newParameter);
                }
            }
        }
        catch
        {
            // Any exception in the block stops processing the remaining parameters. Parameters
            // already added stay in the list, and every failure gives the same message.
            parametersProject.HasError = true;
            parametersProject.ErrorMessage = Resources.ParameterWindow_InvalidParameterMessage;
        }

        return parametersProject;
    }

    /// <summary>
    /// Initializes special types of parameters.
    /// </summary>
    /// <param Name="projectParameters">Project parameters.</param>
    /// <param Name="param">Base parameter.</param>
    /// <param Name="newParameter">New parameter for update.</param>
    /// <result>Edited parameters.</result>
    private async Task InitializeValueParamsAsync(ProjectParameters projectParameters, Parameter param, ScriptParameter newParameter)
    {
        // The DateTime bit is added and the default is evaluated as a script. The result is split
        // in two: Value gets the date part as a round-trip "o" string, and SubValue gets the time
        // of day. For example, a time of 14:30 gives SubValue "14:30:00". An empty default yields
        // the sentinel from _dateTimeMinValue.
        if (param.Type == typeof(DateTime))
        {
            try
            {
                newParameter.Flags |= ScriptParameterType.DateTime;
                // The evaluated DateTime also replaces Parameter.Value, so the underlying
                // Parameter is changed, not only the wrapper.
                newParameter.Parameter.Value = await GetDateTimeFromExpressionAsync(newParameter.Parameter.DefaultValueExpression);
                var value = newParameter.Parameter.Value;
                if (value is DateTime dateTime)
                {
                    newParameter.Value = dateTime.Date.ToString("o");
                    newParameter.SubValue = dateTime.TimeOfDay.ToString();
                }
            }
            catch
            {
                projectParameters.HasError = true;
                projectParameters.ErrorMessage = Resources.ParameterWindow_InvalidParameterMessage;
            }
        }

        // The int and double checks below only validate the text. Nothing is converted or stored,
        // and an empty default passes.
        var str = newParameter.Parameter.DefaultValueExpression;

        if (param.Type == typeof(int))
        {
            if (!string.IsNullOrEmpty(str))
            {
                // int.TryParse accepts whole numbers only, so a default such as "1.5" marks an
                // error.
                if (!int.TryParse(str, out _))
                {
                    projectParameters.HasError = true;
                    projectParameters.ErrorMessage = Resources.ParameterWindow_InvalidParameterMessage;
                }
            }
        }

        if (param.Type == typeof(double))
        {
            if (!string.IsNullOrEmpty(str))
            {
                // A dot is the decimal separator whatever the current culture, so "3.14" passes on
                // any machine.
                var separator = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };

                if (!double.TryParse(str, separator, out _))
                {
                    projectParameters.HasError = true;
                    projectParameters.ErrorMessage = Resources.ParameterWindow_InvalidParameterMessage;
                }
            }
        }
    }

    /// <summary>
    /// Get parameters for robot starting.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <returns>String view for each parameter.</returns>
    public async Task<string> GetParameterStringForRobotAsync(string contactFolderPath)
    {
        // A missing folder or missing file gives an empty string rather than "{}". An existing
        // file with an empty parameter list gives "{}".
        if (string.IsNullOrEmpty(contactFolderPath))
        {
            return string.Empty;
        }
        
        // The async load also runs migrations and rewrites the file before reading it.
        var parameters = await LoadParametersAsync(contactFolderPath);
        if (parameters == null || parameters.ScriptParameters == null)
        {
            return string.Empty;
        }

        var result = new List<string>();

        foreach (var param in parameters.ScriptParameters)
        {
            // The value goes in unquoted, so GetParameterValueAsync must supply any quotes.
            // Entries are joined with ", " and wrapped in braces; for example, Count=5 and Flag
            // empty give {"Count":5, "Flag":"False"}.
            result.Add($@"""{param.Name}"":{await GetParameterValueAsync(param)}");
        }

        var resultString = string.Join(", ", result);

        return $"{{{resultString}}}";
    }

    /// <summary>
    /// Initializes parameters default values.
    /// </summary>
    /// <param Name="parametersProject">Project parameters.</param>
    /// <result>Project parameters.</result>
    public ProjectParameters InitDefaultValues(ProjectParameters parametersProject)
    {
        // Only null Name and Value are filled; empty strings are kept. The same instance is
        // changed and returned.
        foreach (var item in parametersProject.ScriptParameters)
        {
            item.Name ??= item.Parameter.Name;
            item.Value ??= item.Parameter.DefaultValueExpression?.ToString();
        }

        return parametersProject;
    }

    /// <summary>
    /// This method is called to load parameters from a .json file located in the contact folder.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <result>Loaded parameters.</result>
    public ProjectParameters? LoadParameters(string contactFolderPath, string? collectionName = null)
    {
        // Unlike LoadParametersAsync, this runs no migration. It returns null when the file is
        // absent.
        var parameterFilepath = _fileSystem.Path.Combine(contactFolderPath, ParametersSettingFilename);

        return _fileSystem.File.Exists(parameterFilepath)
            ? GetParametersFromCollection(_fileSystem.File.ReadAllText(parameterFilepath), collectionName)
            : null;
    }

    /// <summary>
    /// This method is called to load parameters from a .json file located in the contact folder.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <result>Loaded parameters.</result>
    public async Task<ProjectParameters?> LoadParametersAsync(string? contactFolderPath, string? collectionName = null)
    {
        if (string.IsNullOrEmpty(contactFolderPath))
        {
            return null;
        }

        var parameterFilepath = _fileSystem.Path.Combine(contactFolderPath, ParametersSettingFilename);
        if (!_fileSystem.File.Exists(parameterFilepath))
        {
            return null;
        }

        // Migration rewrites the file in place first, so the read below sees the migrated content.
        await MigrateContactParametersAsync(parameterFilepath, CancellationToken.None);

        return GetParametersFromCollection(
            await _fileSystem.File.ReadAllTextAsync(parameterFilepath),
            collectionName);
    }

    /// <summary>
    /// This method is called to save parameters to a .json file located in the contact folder.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <param Name="projectParameters">Project parameters.</param>
    public void SaveParameters(string? contactFolderPath, ProjectParameters projectParameters, string? collectionName = null)
    {
        var source = GetStringSource(contactFolderPath, projectParameters, collectionName);

        // The file is always overwritten. GetStringSource reads the current file first, so only
        // the default collection is replaced and any other stored data is kept.
        var parameterFilepath = _fileSystem.Path.Combine(contactFolderPath, ParametersSettingFilename);

        _fileSystem.File.WriteAllText(parameterFilepath, source);
    }

    /// <summary>
    /// This method is called to save parameters to a .json file located in the contact folder.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <param Name="projectParameters">Project parameters.</param>
    /// <param Name="force">Should overwrite file if exists</param>
    public async Task SaveParametersAsync(string? contactFolderPath, ProjectParameters projectParameters, string? collectionName = null, bool force = false)
    {
        var parameterFilepath = _fileSystem.Path.Combine(contactFolderPath, ParametersSettingFilename);
        
        // Without force, an existing file is left as it is and the call returns silently, with no
        // merge.
        if (!force && _fileSystem.File.Exists(parameterFilepath))
        {
            return;
        }
        
        var source = GetStringSource(contactFolderPath, projectParameters, collectionName);

        await _fileSystem.File.WriteAllTextAsync(parameterFilepath, source);
    }

    /// <summary>
    /// Determines whether there are any parameters in the project located in the contact folder.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <result>Boolean value is truth if any parameter exists.</result>
    public bool ProjectHasParameter(string contactFolderPath)
    {
        var filepath = _fileSystem.Path.Combine(contactFolderPath, ParametersSettingFilename);
        // The existence check runs first, so a missing file gives false without loading. The
        // synchronous load skips migration.
        return _fileSystem.File.Exists(filepath) && LoadParameters(contactFolderPath)?.ScriptParameters?.Any() == true;
    }

    /// <summary>
    /// Get DateTime value from expression.
    /// </summary>
    /// <param Name="expression">Input expression string.</param>
    /// <result>DateTime value.</result>
    public async Task<DateTime> GetDateTimeFromExpressionAsync(string? expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            // A null or empty expression returns the sentinel instead of throwing.
            return _dateTimeMinValue;
        }

        var options = ScriptOptions.Default.WithImports("System");
        // The expression is compiled and run as a C# script with System imported. A compile error
        // throws from RunAsync itself. Otherwise the result must be a DateTime: "DateTime.Now"
        // works, but a quoted date string ends in ArgumentException.
        var state = await CSharpScript.RunAsync(expression, options);

        if (state.Exception is null)
        {
            if (state.ReturnValue is DateTime result)
            {
                return result;
            }
        }

        throw new ArgumentException("Invalid expression");
    }

    /// <summary>
    /// Get string from expression.
    /// </summary>
    /// <param Name="expression">Input expression string.</param>
    /// <result>String value.</result>
    public async Task<string> GetStringFromExpressionAsync(string? expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            // An empty expression gives an empty string. Otherwise a string literal such as
            // "\"abc\"" returns abc, while a numeric expression throws ArgumentException.
            return string.Empty;
        }

        var options = ScriptOptions.Default.WithImports("System");
        var state = await CSharpScript.RunAsync(expression, options);

        if (state.Exception is null)
        {
            if (state.ReturnValue is string value)
            {
                return value;
            }
        }

        throw new ArgumentException("Invalid expression");
    }

    /// <summary>
    /// Get enumerable from expression.
    /// </summary>
    /// <param Name="expression">Input expression string.</param>
    /// <result>Enumerable.</result>
    public static async Task<IEnumerable> GetEnumerableFromExpressionAsync(string? expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            // An empty expression gives an empty List<string>, so callers always receive a
            // sequence.
            return new List<string>();
        }

        // Importing System.Collections.Generic lets an expression such as new List<string>{"a"}
        // compile. A string result is also IEnumerable, so it is returned as is.
        var options = ScriptOptions.Default.WithImports("System").WithImports("System.Collections.Generic");
        var state = await CSharpScript.RunAsync(expression, options);

        if (state.Exception is null)
        {
            if (state.ReturnValue is IEnumerable value)
            {
                return value;
            }
        }

        throw new ArgumentException("Invalid expression");
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Initializes parameter.
    /// </summary>
    /// <param Name="param">Base parameter.</param>
    /// <param Name="newParameter">New parameter for update.</param>
    /// <result>Edited parameters.</result>
    private static void InitializeParameter(Parameter param, ScriptParameter newParameter)
    {
        // Independent checks add one flag each for bool, FilePath and DirectoryPath. Other types
        // leave Flags unchanged.
        if (param.Type == typeof(bool))
        {
            newParameter.Flags |= ScriptParameterType.Boolean;
        }

        if (param.Type == typeof(FilePath))
        {
            newParameter.Flags |= ScriptParameterType.FilePath;
        }

        if (param.Type == typeof(DirectoryPath))
        {
            newParameter.Flags |= ScriptParameterType.FolderPath;
        }
    }

    /// <summary>
    /// Method that return string Source from project with collection name.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <param Name="projectParameters">Project parameters.</param>
    /// <param Name="collectionName">Current collection name.</param>
    /// <result>Parameters string format text.</result>
    private string GetStringSource(string? contactFolderPath, ProjectParameters projectParameters, string? collectionName)
    {
        // A named collection throws before any file is touched, so nothing is written.
        if (!string.IsNullOrEmpty(collectionName))
        {
            throw new NotImplementedException("Possible implementation in future.");
        }

        // An existing file is deserialized and its default collection updated, keeping everything
        // else. Without a file, a new object holding only the default collection is created.
        var collectionParameters = GetSourceCollection(contactFolderPath);
        
        if (collectionParameters == null)
        {
            collectionParameters = new CollectionParameters();
            collectionParameters.AddDefaultCollection(projectParameters);
        }
        else
        {
            collectionParameters.UpdateDefaultCollection(projectParameters);
        }

        return JsonConvert.SerializeObject(collectionParameters);
    }

    /// <summary>
    /// Method that return collection parameters from contact folder.
    /// </summary>
    /// <param Name="contactFolderPath">Contact folder path.</param>
    /// <result>Collection parameters.</result>
    private CollectionParameters? GetSourceCollection(string? contactFolderPath)
    {
        var parameterFilepath  = _fileSystem.Path.Combine(contactFolderPath, ParametersSettingFilename);
        // Malformed JSON in an existing file throws here and reaches SaveParameters or
        // SaveParametersAsync.
        return _fileSystem.File.Exists(parameterFilepath)
            ? JsonConvert.DeserializeObject<CollectionParameters>(_fileSystem.File.ReadAllText(parameterFilepath))
            : null;
    }

    /// <summary>
    /// Method that return parameters collections from project with collection name.
    /// </summary>
    /// <param Name="source">Source parameters as a string.</param>
    /// <param Name="collectionName">Current collection name.</param>
    /// <result>Project parameters.</result>
    private static ProjectParameters? GetParametersFromCollection(string source, string? collectionName)
    {
        // Named collections throw, so only the default collection is ever returned.
        if(!string.IsNullOrEmpty(collectionName))
        {
            throw new NotImplementedException("Possible implementation in future.");
        }

        var collectionParameters = JsonConvert.DeserializeObject<CollectionParameters>(source);

        if (string.IsNullOrEmpty(collectionName))
        {
            // This is null when the JSON is empty or has no default collection; the loop then runs
            // over an empty list.
            var result = collectionParameters?.DefaultParametersCollection;

            foreach (var item in result?.ScriptParameters ?? new List<ScriptParameter>())
            {
                // Only non-empty defaults are formatted, because FormattingStringsAndPaths reads
                // the first character.
                if (!string.IsNullOrEmpty(item.Parameter.DefaultValueExpression))
                {
                    FormattingStringsAndPaths(item);
                }
            }

            return result;
        }

        return collectionParameters?.Collections.Find(x => x.NameSet == collectionName);
    }

    /// <summary>
    /// Formatting strings and paths.
    /// </summary>
    /// <param Name="item">Script parameter.</param>
    private static void FormattingStringsAndPaths(ScriptParameter item)
    {
        if (item.Parameter.Type == typeof(string) ||
            item.Parameter.Type == typeof(FilePath) ||
            item.Parameter.Type == typeof(DirectoryPath))
        {
            // A leading '@' is removed from string and path defaults; for example, @"C:\x" becomes
            // "C:\x" with its quotes kept.
            if (item.Parameter.DefaultValueExpression[0] == '@')
            {
                item.Parameter.DefaultValueExpression =
                    item.Parameter.DefaultValueExpression[1..^0];
            }
        }

        if (!string.IsNullOrEmpty(item.Value) && item.Parameter.Type == typeof(string))
        {
            // For string values starting with @", ValueJson gets the text without those two
            // characters and without the last character; for example, @"abc" gives abc. Value
            // itself is not changed.
            if (item.Value.StartsWith(@"@"""))
            {
                item.ValueJson = item.Value[2..^1];
            }
        }

        if (item.Parameter.Type == typeof(FilePath) ||
            item.Parameter.Type == typeof(DirectoryPath))
        {
            // Runs after the '@' removal, turning path backslashes into forward slashes; for
            // example, "C:\x" becomes "C:/x".
            item.Parameter.DefaultValueExpression =
                item.Parameter.DefaultValueExpression.Replace("\\", "/");
        }
    }

    /// <summary>
    /// Get string view for parameter.
    /// Sign value.
    /// </summary>
    /// <param Name="value">Script parameter.</param>
    /// <result>Parameter value (string view of value).</result>
    private static async Task<string> GetParameterValueAsync(ScriptParameter value)
    {
        if (value == null)
        {
            return "null";
        }
        // An empty Value gets a placeholder by type. Strings and paths give "", and bool gives
        // "False" in quotes, because false formats as False. Other value types, including int,
        // double and DateTime, give 0. The listed object and collection types give null, and any
        // other type falls through unchanged.
        if(string.IsNullOrEmpty(value.Value))
        {
            if (value.Parameter.Type == typeof(string) ||
               value.Parameter.Type == typeof(FilePath) ||
               value.Parameter.Type == typeof(DirectoryPath))
            {
                return @"""""";
            }

            if (value.Parameter.Type == typeof(bool))
            {
                return $@"""{false}""";
            }

            if(value.Parameter.Type.IsValueType)
            {
                return $@"{0}";
            }

            if (value.Parameter.Type == typeof(object) ||
                value.Parameter.Type == typeof(List<string>) ||
                value.Parameter.Type == typeof(List<object>) ||
                value.Parameter.Type == typeof(Dictionary<string, object>))
            {
                return "null";
            }
        }

        return await GetSignValueAsync(value);
    }

    /// <summary>
    /// Sign string value.
    /// </summary>
    /// <param Name="value">Script parameter.</param>
    /// <result>Parameter value (string view of value).</result>
    private static async Task<string> GetSignValueAsync(ScriptParameter value)
    {
        if (value.Value == null)
        {
            return "null";
        }

        // Path values lose a leading '@' and have backslashes turned to slashes. The result is
        // written back, so the passed ScriptParameter is changed.
        if (value.Parameter.Type == typeof(FilePath) || value.Parameter.Type == typeof(DirectoryPath))
        {
            string valString = value.Value;
            valString = valString.TrimStart('@');
            valString = valString.Replace("\\", "/");
            value.Value = valString;
        }

        if (value.Parameter.Type == typeof(string))
        {
            // A verbatim literal (@"...") is read as a plain one, as paths are above.
            string stringToDeserealize = value.Value.TrimStart('@');
            // If the text already parses as a JSON string literal it is kept. A
            // JsonReaderException doubles every backslash: "C:\x" fails on \x and becomes "C:\\x",
            // while "C:\temp" parses because \t is a valid escape. Other exceptions are not
            // caught.
            try
            {
                if(Newtonsoft.Json.JsonConvert.DeserializeObject<string>($@"{stringToDeserealize}") != null)
                {
                    value.Value = stringToDeserealize;
                }
            }
            catch(JsonReaderException)
            {
                stringToDeserealize = stringToDeserealize.Replace("\\", "\\\\");
            }

            value.Value = stringToDeserealize;
        }

        if (value.Parameter.Type == typeof(DateTime))
        {
            // The date from Value and the time from SubValue are recombined into a quoted
            // round-trip string; SubValue "14:30:00" adds 14h30m to the date's midnight. Any
            // offset is dropped. If SubValue is missing, quoted DateTime.MinValue is used.
            if (value is { Value: not null, SubValue: not null })
            {
                DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(value.Value, CultureInfo.InvariantCulture);
                TimeSpan timeSpan = TimeSpan.Parse(value.SubValue, CultureInfo.InvariantCulture);

                value.Value = $@"""{dateTimeOffset.DateTime.Add(timeSpan):o}""";
            }
            else
            {
                value.Value = $@"""{DateTime.MinValue:o}""";
            }

            value.Parameter.Type = typeof(DateTime);
        }

        // Generic types are run as C# expressions and the resulting sequence is serialized; for
        // example, new List<string>{"a"} gives ["a"].
        if(value.Parameter.Type.IsGenericType)
        {
            return JsonConvert.SerializeObject(await GetEnumerableFromExpressionAsync(value.Value));
        }
        // Remaining types, such as int, double and bool with a value, are returned as raw text, so
        // Value must already be valid JSON for them.
        return value.Value ?? "";
    }

    /// <summary>
    /// Migrates contact parameters to the latest version.
    /// </summary>
    /// <param Name="parameterFilePath">The parameter file path.</param>
    /// <param Name="cancellationToken">The cancellation token.</param>
    private async ValueTask MigrateContactParametersAsync(string parameterFilePath, CancellationToken cancellationToken)
    {
        // The file is loaded, migrated and then always rewritten, on every async load, even when
        // no migration changes anything.
        var migrationObject = await _contactMigrator.LoadAsync(parameterFilePath, cancellationToken);

        await _contactMigrator.ApplyMigrationsAsync(migrationObject, cancellationToken);
        
        // File.Create truncates the existing file. That is safe here because the content was fully
        // loaded above and is written back by SaveAsync.
        await using (var fileStream = _fileSystem.File.Create(parameterFilePath))
        {
            await migrationObject.SaveAsync(fileStream, cancellationToken);
        }
    }

    #endregion

    #endregion
}
