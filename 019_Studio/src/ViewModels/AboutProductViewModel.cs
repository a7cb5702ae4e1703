using System.IO.Compression;
using System.Reactive;
using System.Reactive.Linq;
using BR.Engine;
using QLicense;
using ReactiveUI;
using Studio.Assistive;
using Studio.Interactions;
using Studio.Logging;
using UI.Core;

namespace Studio.ViewModels;

/// <summary>
/// The About screen: the Studio's version, this machine's id, the licence status as the licence
/// check reports it, adding a licence (the activation window) or deleting the licence file, and
/// exporting the logs to a file.
/// </summary>
public class AboutProductViewModel : ViewModelBase, IRoutableViewModel
{
    private LicenseValidationResult _licenseInfo;

    public AboutProductViewModel(IScreen hostScreen)
    {
        HostScreen = hostScreen;
        _licenseInfo = Validate.ValidateLicenseByPath();

        var licenseInfo = this.WhenAnyValue(x => x.LicenseInfo);
        licenseInfo.Select(info => info.Status != LicenseStatus.Success)
                   .ToProperty(this, x => x.CanAddLicense, out _canAddLicense);
        licenseInfo.Select(_ => File.Exists(Validate.LicensePath))
                   .ToProperty(this, x => x.CanDeleteLicense, out _canDeleteLicense);

        CopyGuid = ReactiveCommand.CreateFromObservable(() => SystemInteractions.CopyText.Handle(Guid));
        AddLicense = ReactiveCommand.CreateFromTask(AddLicenseAsync);
        DeleteLicense = ReactiveCommand.CreateFromTask(DeleteLicenseAsync);
        UnloadingLogsCommand = ReactiveCommand.CreateFromTask(UnloadLogsAsync);
        CloseViewCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute().Select(_ => Unit.Default));
    }

    private readonly ObservableAsPropertyHelper<bool> _canAddLicense;
    private readonly ObservableAsPropertyHelper<bool> _canDeleteLicense;

    public string UrlPathSegment => "about";

    public IScreen HostScreen { get; }

    public string ProductVersion => App.AssemblyFileVersion ?? string.Empty;

    /// <summary>The id of this machine.</summary>
    public string Guid => MachineFingerprint.Get();

    /// <summary>What the licence check says of the licence file.</summary>
    public LicenseValidationResult LicenseInfo
    {
        get => _licenseInfo;
        private set => this.RaiseAndSetIfChanged(ref _licenseInfo, value);
    }

    public bool CanAddLicense => _canAddLicense.Value;

    public bool CanDeleteLicense => _canDeleteLicense.Value;

    public ReactiveCommand<Unit, Unit> CopyGuid { get; }

    public ReactiveCommand<Unit, Unit> AddLicense { get; }

    public ReactiveCommand<Unit, Unit> DeleteLicense { get; }

    public ReactiveCommand<Unit, Unit> UnloadingLogsCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseViewCommand { get; }

    /// <summary>Asks whether the licence file is to be deleted.</summary>
    public Interaction<Unit, bool> ConfirmLicenseDeletion { get; } = new();

    /// <summary>Tells whether the deletion went well, with the error when it did not.</summary>
    public Interaction<(bool Success, string Message), Unit> ShowDeletionResult { get; } = new();

    /// <summary>Asks where to save the logs, from a suggested path; answers the path, empty when cancelled.</summary>
    public Interaction<string, string> ShowSaveFileDialogInteraction { get; } = new();

    private async Task AddLicenseAsync()
    {
        await DialogInteractions.ShowActivationDialog.Handle(new ActivationViewModel());
        LicenseInfo = Validate.ValidateLicenseByPath();
    }

    private async Task DeleteLicenseAsync()
    {
        if (!await ConfirmLicenseDeletion.Handle(Unit.Default))
        {
            return;
        }

        try
        {
            File.Delete(Validate.LicensePath);
            await ShowDeletionResult.Handle((true, string.Empty));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            await ShowDeletionResult.Handle((false, exception.Message));
        }

        LicenseInfo = Validate.ValidateLicenseByPath();
    }

    /// <summary>Packs the log folder into the zip file the user chooses.</summary>
    private async Task UnloadLogsAsync()
    {
        var suggested = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            $"studio-logs-{DateTime.Now:yyyy-MM-dd}.zip");
        var path = await ShowSaveFileDialogInteraction.Handle(suggested);
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        await Task.Run(() =>
        {
            File.Delete(path);
            ZipFile.CreateFromDirectory(StudioLoggingConfigurator.LogsFolder, path);
        });
    }
}
