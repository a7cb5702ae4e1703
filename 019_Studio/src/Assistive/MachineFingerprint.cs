using System.Security.Cryptography;
using System.Text;

namespace Studio.Assistive;

/// <summary>
/// The id of this machine that a licence is issued for: a hash of the system's machine id
/// (<c>/etc/machine-id</c> on Linux, else the machine and user names), shown as groups of hex digits.
/// </summary>
public static class MachineFingerprint
{
    private static readonly Lazy<string> Uid = new(Compute);

    public static string Get() => Uid.Value;

    private static string Compute()
    {
        var source = File.Exists("/etc/machine-id")
            ? File.ReadAllText("/etc/machine-id").Trim()
            : $"{Environment.MachineName}/{Environment.UserName}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)))[..20];
        return string.Join('-', hash.Chunk(4).Select(chunk => new string(chunk)));
    }
}
