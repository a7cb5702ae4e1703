using System.Reactive;
using System.Reactive.Linq;
using BR.Engine;
using QLicense;
using ReactiveUI;
using Studio.Assistive;
using Studio.Interactions;
using UI.Core;

namespace Studio.ViewModels;

/// <summary>
/// The activation window: the id of this machine to ask for a licence with, and a licence file
/// to load. A loaded file is put where the licence check reads it; the licence library decides
/// whether it is valid, so an invalid one leaves the Studio in its demo mode.
/// </summary>
public class ActivationViewModel : ViewModelBase
{
    private string? _licenseFilePath;

    public ActivationViewModel()
    {
        UID = MachineFingerprint.Get();
        CopyUidCommand = ReactiveCommand.CreateFromObservable(() => SystemInteractions.CopyText.Handle(UID));
        ChooseFileCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            LicenseFilePath = await ShowFileDialogInteraction.Handle(Unit.Default);
        });
        OpenKnowledgeBaseCommand = ReactiveCommand.Create(KnowledgeBaseManager.OpenActivationInstructionsPage);
        ActivateCommand = ReactiveCommand.Create(
            Activate,
            this.WhenAnyValue(x => x.LicenseFilePath).Select(File.Exists));
    }

    /// <summary>The id of this machine.</summary>
    public string UID { get; }

    /// <summary>The licence file chosen; null until one is.</summary>
    public string? LicenseFilePath
    {
        get => _licenseFilePath;
        set => this.RaiseAndSetIfChanged(ref _licenseFilePath, value);
    }

    /// <summary>Asks the window for a licence file; answers its path, or null when none was chosen.</summary>
    public Interaction<Unit, string?> ShowFileDialogInteraction { get; } = new();

    public ReactiveCommand<Unit, Unit> CopyUidCommand { get; }

    public ReactiveCommand<Unit, Unit> ChooseFileCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenKnowledgeBaseCommand { get; }

    /// <summary>Loads the chosen licence file and answers what the licence check says of it.</summary>
    public ReactiveCommand<Unit, LicenseValidationResult> ActivateCommand { get; }

    private LicenseValidationResult Activate()
    {
        File.Copy(LicenseFilePath!, Validate.LicensePath, overwrite: true);
        return Validate.ValidateLicenseByPath();
    }
}
