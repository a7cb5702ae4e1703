// Stand-in for the QLicense licence library (not served by any registry). It knows no key and
// holds no signature check: every licence it is asked about is refused.
namespace QLicense
{
    public enum LicenseStatus
    {
        Invalid,
        Active,
        Success
    }

    /// <summary>The kinds of licence; a refused licence has none.</summary>
    public enum LicenseTypes
    {
        None
    }

    /// <summary>What a valid licence holds: its kind and its last day.</summary>
    public class LicenseEntity
    {
        public DateTime StopDate { get; init; }

        public LicenseTypes LicenseType { get; init; }
    }

    public class LicenseValidationResult
    {
        public LicenseValidationResult(LicenseStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public LicenseStatus Status { get; }

        public string Message { get; }

        /// <summary>The licence read; null when it was refused.</summary>
        public LicenseEntity? Entity => null;
    }

    public static class LicenseHandler
    {
        /// <summary>
        /// Always refuses: a missing file is reported as such, any other file as not valid.
        /// </summary>
        public static LicenseValidationResult ValidateLicenseFile(string path)
        {
            var message = File.Exists(path) ? "The licence is not valid." : "No licence file was found.";
            return new LicenseValidationResult(LicenseStatus.Invalid, message);
        }
    }
}
