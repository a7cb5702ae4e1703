/*
 * Builds hosts that show the view model held in an item's Tag, and closes a script document only
 * after the closing command agrees.
 */
using System;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    /// <summary>
    /// The item and scope are ignored; each use creates a new host.
    /// </summary>
    internal static IDataTemplate TagViewModelHostTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => CreateTagViewModelHost());

    private async void OnActionClosingAsync(ScriptDocumentViewModel? scriptDocument)
    {
        if (scriptDocument is not null)
        {
            // A false result leaves the document open; only true leads to the close.
            if (await ViewModel!.ClosingDocument.Execute(scriptDocument))
            {
                _ = await ViewModel.CloseDocument.Execute(scriptDocument);
            }
        }
    }

    private static ViewModelViewHost CreateTagViewModelHost()
    {
        var viewModelViewHost = new ViewModelViewHost
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            IsTabStop = false,
            PageTransition = null,
        };

        // The binding reads Tag from the host's data context, not the context itself.
        _ = viewModelViewHost.Bind(ViewModelViewHost.ViewModelProperty, new Binding("Tag"));

        return viewModelViewHost;
    }
}
