namespace PluginInstaller.InstallableExtension;

/// <summary>The outcome of an install, with the text and caption of the message that reports it.</summary>
public class InstallationResult
{
    public InstallationResult(bool isInstalled, string? message, string? caption)
    {
        IsInstalled = isInstalled;
        Message = message;
        Caption = caption;
    }

    public bool IsInstalled { get; }

    public string? Message { get; }

    public string? Caption { get; }
}
