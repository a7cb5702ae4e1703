/*
 * Starts the Avalonia desktop app only when no other Runner process is running in the same
 * session, and registers the interactive runner with Splat before that; otherwise Main simply
 * returns.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Interactive.Runner;
using Runner.Core.Settings;
using Runner.Core.ViewModels;
using Runner.Views;
using Splat;
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Linq;

namespace Runner;

class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        if (!IsRunnerAlreadyWorks())
        {
            // The MessageBox and InputBox steps of the robots run here ask the user over this Runner's pipe.
            Locator.CurrentMutable.RegisterInteractiveRunner();
            BuildAvaloniaApp()
            .WithInterFont()
            .StartWithClassicDesktopLifetime(args);
        }
    }
    public static bool IsRunnerAlreadyWorks()
    {
        Process currentProcess = Process.GetCurrentProcess();
        int sessionId = currentProcess.SessionId;
        // The count includes this process itself, so more than one means another Runner is already
        // open in this session; Runner processes in other sessions are not counted.
        int runnerProcessCount = Process.GetProcesses().Count(proc => proc.SessionId.Equals(sessionId) && proc.ProcessName.Equals("Runner"));
        if (runnerProcessCount > 1)
        {
            return true;
        }
        return false;
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
}
