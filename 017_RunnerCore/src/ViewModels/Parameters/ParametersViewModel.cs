using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using BR.Enums;
using Runner.Core.Contacts;
using Runner.Core.Localization;
using Runner.Core.Models.Parameters;
using Runner.Core.Services;
using static Runner.Core.Extensions.MainThread;

namespace Runner.Core.ViewModels.Parameters;

/// <summary>
/// The parameters window: the script parameters of a contact's project, read from the contact's
/// parameters.json through <see cref="IParameterService"/>, edited in place and saved back.
/// Hidden parameters are kept but not shown; read-only ones are not reset.
/// </summary>
public partial class ParametersViewModel : ViewModelBase
{
    private static readonly Type[] NumberTypes =
    [
        typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal)
    ];

    private readonly IParameterService _parameterService;
    private ProjectParameters? _projectParameters;
    private string? _contactFolderPath;

    public ParametersViewModel(IParameterService parameterService)
    {
        ArgumentNullException.ThrowIfNull(parameterService);

        _parameterService = parameterService;
        ContactName = string.Empty;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        ResetCommand = ReactiveCommand.Create(ResetToDefaults);
    }

    /// <summary>The name of the contact whose parameters are shown.</summary>
    [Reactive]
    public partial string ContactName { get; private set; }

    /// <summary>The parameters the user can see, with their values as text.</summary>
    public ObservableCollection<ScriptParameter> Parameters { get; } = new();

    /// <summary>Whether the window opens before each start of the project.</summary>
    [Reactive]
    public partial bool IsStartup { get; set; }

    /// <summary>Whether the project has any parameter.</summary>
    [Reactive]
    public partial bool HasParameters { get; private set; }

    /// <summary>Whether the parameters could not be read, or a value entered is not valid.</summary>
    [Reactive]
    public partial bool HasError { get; private set; }

    /// <summary>What is wrong when <see cref="HasError"/> is set.</summary>
    [Reactive]
    public partial string? ErrorMessage { get; private set; }

    /// <summary>Checks the values and saves them; answers whether they were saved.</summary>
    public ReactiveCommand<Unit, bool> SaveCommand { get; }

    /// <summary>Puts the default value of each editable parameter back.</summary>
    public ReactiveCommand<Unit, Unit> ResetCommand { get; }

    /// <summary>
    /// Loads the parameters of the contact's project. Values not set yet take the parameters'
    /// default values; with <paramref name="saveDefaultValues"/> those are also saved at once, so
    /// a robot started without the window opened gets them.
    /// </summary>
    public async Task UpdateParametersAsync(IContact contact, bool saveDefaultValues)
    {
        ArgumentNullException.ThrowIfNull(contact);

        string? folder = contact.Paths?.ContactPath;
        ProjectParameters parameters = (string.IsNullOrEmpty(folder) ? null : await _parameterService.LoadParametersAsync(folder))
                                       ?? new ProjectParameters();

        bool valuesFilled = parameters.ScriptParameters.Any(x => x.Value is null && x.Parameter?.DefaultValueExpression is not null);
        _parameterService.InitDefaultValues(parameters);
        if (saveDefaultValues && valuesFilled && !string.IsNullOrEmpty(folder))
        {
            await _parameterService.SaveParametersAsync(folder, parameters, null, true);
        }

        await OnMainThread(() =>
        {
            _contactFolderPath = folder;
            _projectParameters = parameters;
            ContactName = contact.DisplayStyle?.DisplayName ?? string.Empty;
            IsStartup = parameters.IsStartup;
            HasParameters = parameters.HasParameters;
            HasError = parameters.HasError;
            ErrorMessage = parameters.ErrorMessage;

            Parameters.Clear();
            foreach (ScriptParameter parameter in parameters.ScriptParameters.Where(x => !x.Flags.HasFlag(ScriptParameterType.HIDDEN)))
            {
                Parameters.Add(parameter);
            }
        });
    }

    private async Task<bool> SaveAsync()
    {
        if (_projectParameters is null || string.IsNullOrEmpty(_contactFolderPath))
        {
            return false;
        }

        ScriptParameter? invalid = Parameters.FirstOrDefault(x => !IsValid(x));
        if (invalid is not null)
        {
            HasError = true;
            ErrorMessage = $"{Resources.ParameterWindow_InvalidParameterMessage} ({invalid.Name})";
            return false;
        }

        foreach (ScriptParameter parameter in Parameters)
        {
            QuoteText(parameter);
        }

        _projectParameters.IsStartup = IsStartup;
        _projectParameters.HasError = false;
        _projectParameters.ErrorMessage = null;
        await _parameterService.SaveParametersAsync(_contactFolderPath, _projectParameters, null, true);

        HasError = false;
        ErrorMessage = null;
        return true;
    }

    private void ResetToDefaults()
    {
        foreach (ScriptParameter parameter in Parameters.Where(x => !x.Flags.HasFlag(ScriptParameterType.READONLY)))
        {
            parameter.Value = parameter.Parameter?.DefaultValueExpression;
            parameter.SubValue = null;
            parameter.ValueJson = null;
        }

        // The items are plain models: replacing them makes the view read the new values.
        List<ScriptParameter> items = Parameters.ToList();
        Parameters.Clear();
        foreach (ScriptParameter item in items)
        {
            Parameters.Add(item);
        }
    }

    /// <summary>
    /// Text typed for a text or path parameter becomes the quoted literal that the robot's
    /// parameters (JSON) take; a value already quoted, verbatim or an expression stays.
    /// </summary>
    private static void QuoteText(ScriptParameter parameter)
    {
        string? value = parameter.Value;
        bool isText = parameter.Parameter?.Type == typeof(string)
                      || parameter.Flags.HasFlag(ScriptParameterType.FilePath)
                      || parameter.Flags.HasFlag(ScriptParameterType.FolderPath);
        if (!isText || value is null || parameter.Flags.HasFlag(ScriptParameterType.Expression)
            || value.StartsWith("@\"", StringComparison.Ordinal) || value is ['"', .., '"'])
        {
            return;
        }

        parameter.Value = JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// Whether the value fits the parameter: a boolean is true or false, a date parses, a number
    /// parses; expressions and other types are taken as they are.
    /// </summary>
    private static bool IsValid(ScriptParameter parameter)
    {
        string? value = parameter.Value;
        if (string.IsNullOrWhiteSpace(value) || parameter.Flags.HasFlag(ScriptParameterType.Expression))
        {
            return true;
        }

        Type type = parameter.Parameter?.Type ?? typeof(object);
        if (parameter.Flags.HasFlag(ScriptParameterType.Boolean) || type == typeof(bool))
        {
            return bool.TryParse(value.Trim('"'), out _);
        }

        if (parameter.Flags.HasFlag(ScriptParameterType.DateTime) || type == typeof(DateTime))
        {
            return DateTimeOffset.TryParse(value.Trim('"'), CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
                   && (string.IsNullOrWhiteSpace(parameter.SubValue)
                       || TimeSpan.TryParse(parameter.SubValue, CultureInfo.InvariantCulture, out _));
        }

        if (NumberTypes.Contains(type))
        {
            return decimal.TryParse(value, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out _);
        }

        return true;
    }
}
