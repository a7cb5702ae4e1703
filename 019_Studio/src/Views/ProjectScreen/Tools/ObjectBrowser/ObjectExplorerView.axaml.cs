using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

/// <summary>
/// The object browser's content: the value's members in one tab and its text in another, each
/// shown by the view registered for its view model.
/// </summary>
public partial class ObjectExplorerView : ReactiveUserControl<ObjectExplorerViewModel>
{
    public ObjectExplorerView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.PropertyBrowser, v => v.PropertyBrowserHost.ViewModel).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Representation, v => v.RepresentationHost.ViewModel).DisposeWith(d);
        });
    }
}
