/*
 * Builds a window that hosts an object explorer view bound to the given view model. The window has
 * a fixed starting size and a minimum size, and Escape closes it. Its startup position depends on
 * whether an owner is given.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools.ObjectBrowser;

namespace Studio.Helpers;

internal static class ObjectBrowserWindowCreator
{
    internal static Window Create(
        ObjectExplorerViewModel viewModel,
        Window? owner = null)
    {
        ObjectExplorerView explorerView = new ObjectExplorerView
        {
            ViewModel = viewModel
        };

        var window = new Window
        {
            Background = Brushes.White,
            WindowState = WindowState.Normal,
            UseLayoutRounding = true,
            Width = 800,
            Height = 500,
            MinWidth = 300,
            MinHeight = 200,
            Content = explorerView,
            Theme = (ControlTheme?)Application.Current?.FindResource("StudioWindow")
        };

        window.KeyDown += (s, e) =>
        {
            // The sender is checked as a Window, so the handler closes whichever window raised the
            // key event.
            if (e.Key == Key.Escape && s is Window w)
            {
                w.Close();
            }
        };

        // The owner only decides the startup location here. It is not assigned to the window, and
        // the window is returned without being shown.
        if (owner is not null)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        return window;
    }
}
