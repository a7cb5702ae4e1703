using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.Connections
{
	/// <summary>
	/// A connection to a master server: its address, the login and the password, which is kept
	/// encrypted (AES-GCM) with a key tied to this computer and user, so a settings file copied
	/// elsewhere cannot be read.
	/// </summary>
	public class MasterConnectionContact : IConnectionContact
	{
		/// <summary>Folder of these contacts under the data folder's Contacts folder.</summary>
		internal const string ContactsFolderName = "MasterConnections";

		private const int NonceSize = 12;
		private const int TagSize = 16;

		private static readonly Lazy<byte[]> PasswordKey = new(() => Rfc2898DeriveBytes.Pbkdf2(
			Encoding.UTF8.GetBytes($"{Environment.MachineName}\n{Environment.UserName}"),
			Encoding.UTF8.GetBytes("EvvivioRpa.Runner.MasterConnection"),
			100_000,
			HashAlgorithmName.SHA256,
			32));

		[JsonProperty]
		public Guid Guid { get; private set; } = Guid.NewGuid();

		public ContactDisplayStyle DisplayStyle { get; set; } = new();

		[JsonIgnore]
		public ContactPaths Paths { get; private set; } = null!;

		/// <summary>Whether the Runner connects to this master when it starts; at most one contact has it.</summary>
		public bool AutoConnect { get; set; }

		/// <summary>The master's address (http or https URL).</summary>
		public string Address { get; set; } = string.Empty;

		public string Login { get; set; } = string.Empty;

		/// <summary>The encrypted password (base64 of nonce, tag and cipher text); empty for none.</summary>
		public string PasswordHash { get; set; } = string.Empty;

		/// <summary>Whether <see cref="PasswordHash"/> is empty or can be decrypted here.</summary>
		[JsonIgnore]
		public bool PasswordHashCanDecrypted => string.IsNullOrEmpty(PasswordHash) || GetPassword() is not null;

		/// <inheritdoc />
		public void BuildPaths()
		{
			Paths = new ContactPaths(Path.Combine("Contacts", ContactsFolderName, Guid.ToString()));
		}

		/// <summary>Encrypts the password into <see cref="PasswordHash"/>; null or empty clears it.</summary>
		public void SetPassword(string? password)
		{
			if (string.IsNullOrEmpty(password))
			{
				PasswordHash = string.Empty;
				return;
			}

			byte[] plain = Encoding.UTF8.GetBytes(password);
			byte[] packed = new byte[NonceSize + TagSize + plain.Length];
			Span<byte> nonce = packed.AsSpan(0, NonceSize);
			RandomNumberGenerator.Fill(nonce);

			using var aes = new AesGcm(PasswordKey.Value, TagSize);
			aes.Encrypt(nonce, plain, packed.AsSpan(NonceSize + TagSize), packed.AsSpan(NonceSize, TagSize));

			PasswordHash = Convert.ToBase64String(packed);
		}

		/// <summary>The decrypted password; empty when none is set, null when it cannot be decrypted here.</summary>
		public string? GetPassword()
		{
			if (string.IsNullOrEmpty(PasswordHash))
			{
				return string.Empty;
			}

			try
			{
				byte[] packed = Convert.FromBase64String(PasswordHash);
				if (packed.Length < NonceSize + TagSize)
				{
					return null;
				}

				byte[] plain = new byte[packed.Length - NonceSize - TagSize];
				using var aes = new AesGcm(PasswordKey.Value, TagSize);
				aes.Decrypt(packed.AsSpan(0, NonceSize), packed.AsSpan(NonceSize + TagSize), packed.AsSpan(NonceSize, TagSize), plain);

				return Encoding.UTF8.GetString(plain);
			}
			catch (Exception exception) when (exception is FormatException or CryptographicException)
			{
				return null;
			}
		}
	}
}
