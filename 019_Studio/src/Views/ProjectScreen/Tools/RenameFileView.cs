using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>The rename dialog of a script file, built in code: closes with true once renamed.</summary>
public class RenameFileView : ReactiveWindow<RenameFileViewModel>
{
    private readonly TextBox _name = new() { Name = "nameTextBox" };
    private readonly Button _rename = new() { Content = UIElements.RenameFileView_RenameFile, IsDefault = true };
    private readonly Button _cancel = new() { Content = UIElements.CreateUserTemplate_Cancel, IsCancel = true };

    public RenameFileView()
    {
        Title = UIElements.RenameFileView_Title;
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        CanResize = false;
        Content = new StackPanel
        {
            Margin = new Thickness(16d),
            Spacing = 8d,
            MinWidth = 320d,
            Children =
            {
                new TextBlock { Text = UIElements.RenameFileView_NewFileName },
                _name,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right, Children = { _rename, _cancel } },
            },
        };

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.Name, v => v._name.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Rename, v => v._rename).DisposeWith(d);
            this.WhenAnyObservable(v => v.ViewModel!.Rename).Subscribe(_ => Close(true)).DisposeWith(d);
            _cancel.Click += (_, _) => Close(false);
        });
    }
}
