using QLicense;

namespace Evvivio.Licensing
{
    /// <summary>The id of this machine that licences are issued for.</summary>
    public interface IFingerprintService
    {
        string GetFingerprint();
    }

    /// <summary>Checks the licence the suite runs under.</summary>
    public interface ILicenseValidator
    {
        /// <summary>Reads and checks the licence file again on every call.</summary>
        LicenseValidationResult ValidateLicense();
    }

    /// <summary>
    /// The licence file beside the program, checked by the licence library (<see cref="BR.Engine.Validate"/>); with the
    /// QLicense stand-in every licence is refused.
    /// </summary>
    public sealed class LocalLicenseValidator : ILicenseValidator
    {
        public LicenseValidationResult ValidateLicense() => BR.Engine.Validate.ValidateLicenseByPath();
    }
}
