using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using BR.Core;
using BR.Model;
using Splat;

namespace Interactive.Avalonia
{
    public static class InteractiveAvaloniaResolverExtensions
    {
        /// <summary>
        /// The MessageBox and InputBox steps of the robots that the Studio runs show their boxes
        /// in the Studio's own windows.
        /// </summary>
        public static IMutableDependencyResolver RegisterInteractiveAvalonia(this IMutableDependencyResolver resolver)
        {
            resolver.RegisterLazySingleton<IMessageBox>(() => new MessageBox());
            resolver.RegisterLazySingleton<IInputBox>(() => new InputBox());
            return resolver;
        }
    }

    /// <summary>Shows a step's message in a window and waits until the user closes it or the timeout ends.</summary>
    public class MessageBox : IMessageBox
    {
        public void Execute(int? optionID, IMessageBoxActivity baseActivity)
            => PromptWindow.Show(baseActivity, null, false);
    }

    /// <summary>Asks for a text or a file path in a window; the answer becomes the step's result, empty on timeout.</summary>
    public class InputBox : IInputBox
    {
        public void Execute(int? optionID, IInputBoxActivity baseActivity)
            => baseActivity.Result = PromptWindow.Show(baseActivity, new TextBox(), baseActivity.ShowFilePathChooser);
    }

    /// <summary>The window of a prompt: its text, an optional input, OK; it closes by itself after the step's timeout.</summary>
    internal static class PromptWindow
    {
        /// <summary>Shows the window on the UI thread and blocks the robot's thread until it closes.</summary>
        public static string Show(IMessageBoxActivity activity, TextBox? input, bool chooseFile)
            => Dispatcher.UIThread.InvokeAsync(() => ShowAsync(activity, input, chooseFile)).GetAwaiter().GetResult();

        private static async Task<string> ShowAsync(IMessageBoxActivity activity, TextBox? input, bool chooseFile)
        {
            var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            var panel = new StackPanel { Margin = new Thickness(12), Spacing = 8 };
            panel.Children.Add(new TextBlock { Text = activity.Text ?? string.Empty, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap });
            var window = new Window
            {
                Title = activity.Title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = panel
            };
            if (input != null)
            {
                panel.Children.Add(input);
                if (chooseFile)
                {
                    var browse = new Button { Content = "…" };
                    browse.Click += async (_, _) =>
                    {
                        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions());
                        input.Text = files.FirstOrDefault()?.TryGetLocalPath() ?? input.Text;
                    };
                    panel.Children.Add(browse);
                }
            }

            panel.Children.Add(ok);
            var answered = false;
            ok.Click += (_, _) =>
            {
                answered = true;
                window.Close();
            };

            var closed = new TaskCompletionSource();
            window.Closed += (_, _) => closed.TrySetResult();
            using var timeout = activity.Timeout > 0
                ? DispatcherTimer.RunOnce(window.Close, TimeSpan.FromSeconds(activity.Timeout))
                : null;
            if ((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow is { IsVisible: true } owner)
            {
                _ = window.ShowDialog(owner);
            }
            else
            {
                window.Show();
            }

            await closed.Task;
            return answered ? input?.Text ?? string.Empty : string.Empty;
        }
    }
}
