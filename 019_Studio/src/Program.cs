using System;
using Avalonia;
using Avalonia.Logging;
using Studio.Extensions;

namespace Studio;

class Program
{
	// Program entry point.
	[STAThread]
	public static void Main(string[] args)
		=> BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

	// AppBuilder configuration used by the designer.
	public static AppBuilder BuildAvaloniaApp()
		=> AppBuilder.Configure<App>()
			.UsePlatformDetect()
			.LogToTrace(LogEventLevel.Warning)
			.UseCustomFileDialogs();
}
