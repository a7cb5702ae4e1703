using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using NLog;

namespace Runner.Core.Contacts
{
	/// <summary>
	/// Rules shared by all contacts: the limits and patterns of names and icon letters, unique
	/// default names, and opening a contact's folder in the desktop's file manager.
	/// </summary>
	public static class ContactHelper
	{
		public const int MaxContactDisplayNameLength = 50;

		public const int MaxContactDescriptionLength = 1000;

		/// <summary>Longest text a custom contact may show when it is selected.</summary>
		public const int MaxRepresentationLength = 100;

		public const int MaxIconCharactersLength = 2;

		/// <summary>
		/// A display name: letters, digits, spaces and _ . , ( ) [ ] # № @ &amp; + ' -, with at least one
		/// letter or digit and no space at either end.
		/// </summary>
		public static readonly Regex ContactDisplayNameRegex = new(
			@"^(?=.*[\p{L}\p{N}])(?!\s)[\p{L}\p{M}\p{N} _.,()\[\]#№@&+'-]+(?<!\s)$",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>Icon letters: letters and digits only.</summary>
		public static readonly Regex ContactCharactersRegex = new(
			@"^[\p{L}\p{N}]+$",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private const string FallbackDisplayName = "Contact";

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Opens the folder in the file manager (xdg-open on Linux), creating it first if it does
		/// not exist yet. A missing opener is logged, not thrown.
		/// </summary>
		public static void OpenFolder(string path)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(path);

			Directory.CreateDirectory(path);

			string opener = OperatingSystem.IsWindows() ? "explorer.exe"
				: OperatingSystem.IsMacOS() ? "open"
				: "xdg-open";

			var startInfo = new ProcessStartInfo(opener) { UseShellExecute = false };
			startInfo.ArgumentList.Add(path);

			try
			{
				using Process? process = Process.Start(startInfo);
			}
			catch (Win32Exception exception)
			{
				Logger.Error(exception, $"Could not open the folder '{path}' with {opener}.");
			}
		}

		/// <summary>
		/// Makes a display name from <paramref name="name"/> that no entry of
		/// <paramref name="existingNames"/> has (compared ignoring case): characters the name pattern
		/// does not allow become spaces, the name is cut to the length limit, and " (2)", " (3)" …
		/// is added while the name is taken. A name with no letter or digit becomes "Contact".
		/// </summary>
		public static string GetDefaultUniqueDisplayName(string name, List<string> existingNames)
		{
			var taken = new HashSet<string>(existingNames?.Where(x => x is not null) ?? [], StringComparer.OrdinalIgnoreCase);

			string baseName = Cut(Sanitize(name), MaxContactDisplayNameLength);
			if (!taken.Contains(baseName))
			{
				return baseName;
			}

			for (int number = 2; ; number++)
			{
				string suffix = $" ({number})";
				string candidate = Cut(baseName, MaxContactDisplayNameLength - suffix.Length) + suffix;
				if (!taken.Contains(candidate))
				{
					return candidate;
				}
			}
		}

		private static string Sanitize(string? name)
		{
			var builder = new StringBuilder();
			foreach (char c in name ?? string.Empty)
			{
				bool allowed = char.IsLetterOrDigit(c)
					|| char.GetUnicodeCategory(c) is System.Globalization.UnicodeCategory.NonSpacingMark
						or System.Globalization.UnicodeCategory.SpacingCombiningMark
						or System.Globalization.UnicodeCategory.EnclosingMark
					|| "_.,()[]#№@&+'-".Contains(c);

				// Disallowed characters and runs of white space become one space.
				if (allowed)
				{
					builder.Append(c);
				}
				else if (builder.Length > 0 && builder[^1] != ' ')
				{
					builder.Append(' ');
				}
			}

			string result = builder.ToString().Trim();
			return result.Any(char.IsLetterOrDigit) ? result : FallbackDisplayName;
		}

		private static string Cut(string name, int maxLength)
		{
			return name.Length <= maxLength ? name : name[..maxLength].TrimEnd();
		}
	}
}
