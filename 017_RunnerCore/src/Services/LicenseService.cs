using BR.Engine;
using Robot.Core;
using Runner.Core.Contacts;

namespace Runner.Core.Services;

/// <summary>
/// Gives robots their licence: the local licence file, checked by the robot engine, or a licence
/// from the pool of the connected master.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    private readonly IRobotExtended _robot;
    private readonly IRunnerConnectionsService _runnerConnectionsService;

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
    /// With a master: a licence from its pool; the master API has no pool call yet, so the pool
    /// refuses (null) and the caller falls back to the local licence.
    /// </summary>
    public Task<string> GetLicense(ITaskContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);

        if (MasterConnected)
        {
            return Task.FromResult<string>(null!);
        }

        return Task.FromResult(HaveLocalLicense ? Validate.LicensePath : null!);
    }

    /// <summary>
    /// Gives back the contact's pool licence. No pool licence is ever taken (see
    /// <see cref="GetLicense"/>), so there is nothing to give back, and the local licence is not
    /// held by a run.
    /// </summary>
    public Task ReleaseLicense(ITaskContact contact) => Task.CompletedTask;
}
