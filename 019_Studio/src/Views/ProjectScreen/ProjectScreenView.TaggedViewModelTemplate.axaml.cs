/*
 * Builds, per templated item, a ReactiveUI host that resolves and shows the view for the view
 * model found in the item's Tag.
 */
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using Studio.Logic.Design;
using Studio.Logic.Interfaces;
using Studio.Models.Design;
using Studio.Services;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    // Each panel section of the screen is rendered through this template:
    // the view model to show is carried in the item's Tag.
    private static readonly FuncDataTemplate<object> TaggedViewModelTemplate =
        new FuncDataTemplate<object>((_, _) => CreateTaggedViewModelHost());

    private static ViewModelViewHost CreateTaggedViewModelHost()
    {
        // A null PageTransition swaps views without animation, and turning IsTabStop off keeps the
        // host itself out of the Tab order.
        var host = new ViewModelViewHost
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            IsTabStop = false,
            PageTransition = null
        };
        // The path resolves against the host's DataContext, not the host's own Tag, so a data item
        // without a Tag leaves ViewModel unset.
        host.Bind(ViewModelViewHost.ViewModelProperty, new Binding("Tag"));
        return host;
    }
}
