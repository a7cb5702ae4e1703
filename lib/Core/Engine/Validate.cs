using QLicense;

namespace BR.Engine
{
    /// <summary>Checks the local licence file through the licence library.</summary>
    public static class Validate
    {
        /// <summary>The licence file beside the program.</summary>
        public static string LicensePath => Path.Combine(AppContext.BaseDirectory, "license.lic");

        public static LicenseValidationResult ValidateLicenseByPath() => LicenseHandler.ValidateLicenseFile(LicensePath);
    }
}
