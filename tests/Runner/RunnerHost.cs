using System.Collections.Concurrent;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Runner.Core.ViewModels;
using Interactive.Runner;
using Runner;
using Runner.Views;

namespace Tests.Runner;

/// <summary>
/// The Runner as its App joins it (DiExtensions, the container reached from Splat, the main
/// window), under Avalonia.Headless, over a data folder of the tests' own.
/// </summary>
public sealed class RunnerHost : IDisposable
{
    public static readonly string DataFolder = Directory.CreateTempSubdirectory("runner-tests-").FullName;

    /// <summary>What the Runner's commands threw: the App logs it, the test that caused it fails.</summary>
    private static readonly ConcurrentQueue<Exception> Thrown = new();

    private readonly ServiceProvider _services;

    static RunnerHost()
    {
        Environment.SetEnvironmentVariable("EVVIVIO_RUNNER_DATA_DIR", DataFolder);
        Environment.SetEnvironmentVariable("EVVIVIO_PACKAGES_DIR", Path.Combine(DataFolder, "packages"));
        // As Program.Main does: the robots' prompts ask this Runner over its pipe.
        Splat.Locator.CurrentMutable.RegisterInteractiveRunner();
        RxApp.DefaultExceptionHandler = Observer.Create<Exception>(Thrown.Enqueue);
    }

    public RunnerHost()
    {
        var services = new ServiceCollection();
        services.ConfigureServices();
        _services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
        global::Runner.App.RegisterInSplat(services, _services);
        Window = _services.GetRequiredService<MainWindow>();
        ViewModel = _services.GetRequiredService<MainWindowViewModel>();
        Window.ViewModel = ViewModel;
        Window.DataContext = ViewModel;
        Window.Show();
    }

    public MainWindow Window { get; }

    public MainWindowViewModel ViewModel { get; }

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>The dialog the window shows now, once it is open.</summary>
    public async Task<T> DialogAsync<T>() where T : Window
    {
        await WaitUntilAsync(() => Window.OwnedWindows.OfType<T>().Any());
        return Window.OwnedWindows.OfType<T>().Last();
    }

    /// <summary>Clicks the button of <paramref name="dialog"/> that shows <paramref name="text"/>, or that is named so.</summary>
    public static void Press(Window dialog, string text)
        => dialog.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, text) || b.Name == text)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "Timed out.");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Closes the window. The services stay: Splat's locator, which the whole test run shares,
    /// answers from them (IHighliter and the like) until the next host's replace them. What the
    /// commands threw meanwhile fails the test.
    /// </summary>
    public void Dispose()
    {
        foreach (var dialog in Window.OwnedWindows.ToList())
        {
            dialog.Close();
        }

        Window.Close();
        // Work the window left queued runs in this test's application, not in the next one's.
        Dispatcher.UIThread.RunJobs();
        var thrown = Thrown.ToArray();
        Thrown.Clear();
        Assert.Empty(thrown);
    }
}
