using System.Collections.Concurrent;
using BR.Engine;
using Robot.Core;
using Runner.Core.Contacts;
using Runner.Logging;

namespace Runner.Core.Services;

/// <summary>
/// Gives robots their licence: the local licence file, checked by the robot engine, or a licence
/// from the pool of the connected master.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    private readonly IRobotExtended _robot;
    private readonly IRunnerConnectionsService _runnerConnectionsService;
    private readonly ConcurrentDictionary<Guid, string> _poolLicenses = new();

    public LicenseService(IRobotExtended robot, IRunnerConnectionsService runnerConnectionsService)
    {
        _robot = robot;
        _runnerConnectionsService = runnerConnectionsService;
    }

    /// <summary>
    /// Whether the licence file beside the program passes the engine's check.
    /// </summary>
    public bool HaveLocalLicense => _robot.HaveLocalLicense;

    /// <summary>
    /// Whether a master is connected: its connector exists and has signed in.
    /// </summary>
    public bool MasterConnected => _runnerConnectionsService.MasterConnector?.MasterVersion is not null;

    /// <summary>
    /// Without a master: the local licence file's path when it passes the check, else null.
    /// With a master: a licence from its pool, written to a file whose path is given; "" when
    /// none is free, null when the master refuses or can't be asked.
    /// </summary>
    public async Task<string> GetLicense(ITaskContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);

        if (!MasterConnected)
        {
            return HaveLocalLicense ? Validate.LicensePath : null!;
        }

        string? license;
        try
        {
            license = await _runnerConnectionsService.MasterConnector.MasterApi.TakeLicenseAsync();
        }
        catch (HttpRequestException exception)
        {
            RunnerLogger.Error(exception.Message);
            return null!;
        }

        if (string.IsNullOrEmpty(license))
        {
            return license!;
        }

        string path = Path.Combine(Path.GetTempPath(), $"evvivio-master-license-{contact.Guid}.lic");
        await File.WriteAllTextAsync(path, license);
        _poolLicenses[contact.Guid] = path;
        return path;
    }

    /// <summary>Gives the contact's pool licence back to the master, if it holds one.</summary>
    public async Task ReleaseLicense(ITaskContact contact)
    {
        if (!_poolLicenses.TryRemove(contact.Guid, out string? path))
        {
            return;
        }

        File.Delete(path);
        try
        {
            await _runnerConnectionsService.MasterConnector.MasterApi.ReleaseLicenseAsync();
        }
        catch (HttpRequestException exception)
        {
            RunnerLogger.Error(exception.Message);
        }
    }
}
