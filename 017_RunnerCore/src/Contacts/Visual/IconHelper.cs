using System.Collections.Concurrent;
using NLog;
using SkiaSharp;

namespace Runner.Core.Contacts.Visual
{
	/// <summary>
	/// Draws contact icons: the icon letters in white on a round background whose colour follows
	/// the contact's name. Icons are PNG bytes.
	/// </summary>
	public static class IconHelper
	{
		private const int IconSize = 96;

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private static readonly SKColor[] Palette =
		[
			new SKColor(0x1E, 0x88, 0xE5),
			new SKColor(0x43, 0xA0, 0x47),
			new SKColor(0xF4, 0x51, 0x1E),
			new SKColor(0x8E, 0x24, 0xAA),
			new SKColor(0x00, 0x89, 0x7B),
			new SKColor(0xD8, 0x1B, 0x60),
			new SKColor(0x6D, 0x4C, 0x41),
			new SKColor(0x39, 0x49, 0xAB)
		];

		private static readonly ConcurrentDictionary<string, byte[]> Cache = new();

		/// <summary>
		/// The icon of the style; icons with the same letters and colour are drawn once and shared.
		/// </summary>
		public static byte[] GetIcon(ContactDisplayStyle style)
		{
			ArgumentNullException.ThrowIfNull(style);

			string letters = GetLetters(style);
			SKColor background = GetBackground(style);

			return Cache.GetOrAdd($"{letters}\n{background}", _ => Render(letters, background));
		}

		/// <summary>Draws a fresh icon of the style, without the shared cache.</summary>
		public static byte[] GenerateThumbnailIcon(ContactDisplayStyle style)
		{
			ArgumentNullException.ThrowIfNull(style);

			return Render(GetLetters(style), GetBackground(style));
		}

		/// <summary>The icon letters, or else the first letter or digit of the name, upper-cased.</summary>
		private static string GetLetters(ContactDisplayStyle style)
		{
			if (!string.IsNullOrWhiteSpace(style.IconLetters))
			{
				return style.IconLetters.Trim().ToUpperInvariant();
			}

			char first = (style.DisplayName ?? string.Empty).FirstOrDefault(char.IsLetterOrDigit);
			return first == default ? string.Empty : char.ToUpperInvariant(first).ToString();
		}

		/// <summary>A palette colour picked by a stable (FNV-1a) hash of the name.</summary>
		private static SKColor GetBackground(ContactDisplayStyle style)
		{
			uint hash = 2166136261;
			foreach (char c in style.DisplayName ?? string.Empty)
			{
				hash = (hash ^ c) * 16777619;
			}

			return Palette[hash % (uint)Palette.Length];
		}

		/// <summary>
		/// Renders the icon to PNG. Where Skia's native library is missing, logs it and returns an
		/// empty array.
		/// </summary>
		private static byte[] Render(string letters, SKColor background)
		{
			try
			{
				using var bitmap = new SKBitmap(new SKImageInfo(IconSize, IconSize, SKColorType.Rgba8888, SKAlphaType.Premul));
				using (var canvas = new SKCanvas(bitmap))
				{
					canvas.Clear(SKColors.Transparent);

					using var fill = new SKPaint { Color = background, IsAntialias = true, Style = SKPaintStyle.Fill };
					canvas.DrawCircle(IconSize / 2f, IconSize / 2f, IconSize / 2f, fill);

					if (letters.Length > 0)
					{
						DrawLetters(canvas, letters);
					}
				}

				using SKImage image = SKImage.FromBitmap(bitmap);
				using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
				return data.ToArray();
			}
			catch (Exception exception) when (exception is DllNotFoundException or TypeInitializationException)
			{
				Logger.Error(exception, "Contact icon not drawn: the Skia native library is missing.");
				return [];
			}
		}

		private static void DrawLetters(SKCanvas canvas, string letters)
		{
			// A typeface that has the first letter, so non-Latin letters are drawn too.
			SKTypeface? matched = SKFontManager.Default.MatchCharacter(letters[0]);
			try
			{
				using var paint = new SKPaint
				{
					Color = SKColors.White,
					IsAntialias = true,
					Typeface = matched ?? SKTypeface.Default,
					TextSize = IconSize * (letters.Length > 1 ? 0.38f : 0.5f),
					TextAlign = SKTextAlign.Center,
					FakeBoldText = true
				};

				var bounds = new SKRect();
				paint.MeasureText(letters, ref bounds);
				canvas.DrawText(letters, IconSize / 2f, IconSize / 2f - bounds.MidY, paint);
			}
			finally
			{
				matched?.Dispose();
			}
		}
	}
}
