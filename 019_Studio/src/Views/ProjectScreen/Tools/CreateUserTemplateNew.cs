using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>The dialog that names a new user template, built in code: closes with true on Create.</summary>
public class CreateUserTemplateNew : ReactiveWindow<CreateUserTemplateViewModelNew>
{
    private readonly TextBox _name = new() { Name = "nameTextBox" };
    private readonly Button _create = new() { Content = UIElements.CreateUserTemplate_Apply, IsDefault = true };
    private readonly Button _cancel = new() { Content = UIElements.CreateUserTemplate_Cancel, IsCancel = true };

    public CreateUserTemplateNew()
    {
        Title = UIElements.CreateUserTemplate_Title;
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
                new TextBlock { Text = UIElements.CreateUserTemplate_NameTemplate },
                _name,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right, Children = { _create, _cancel } },
            },
        };

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.TemplateName, v => v._name.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Create, v => v._create).DisposeWith(d);
            this.WhenAnyObservable(v => v.ViewModel!.Create).Subscribe(_ => Close(true)).DisposeWith(d);
            _cancel.Click += (_, _) => Close(false);
        });
    }
}
