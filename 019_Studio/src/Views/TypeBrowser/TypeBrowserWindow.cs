/*
 * Builds the type browser in code and, while active, binds it to TypeBrowserViewModel. The search
 * text and the selected type go both ways, the found types fill the list, and the arguments row
 * shows only while a generic type is selected. Select runs CreateCommand, each value it produces
 * closes the window with true, and Cancel closes it with false.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.TypeBrowser;

/// <summary>
/// The type browser, built in code: a search box, the types found, the type arguments of a
/// generic type; it closes once a type is created, or on Cancel with none.
/// </summary>
public class TypeBrowserWindow : ReactiveWindow<TypeBrowserViewModel>
{
    private readonly TextBox _search = new() { Watermark = UIElements.TypeBrowser_Search };
    /// <summary>
    /// Each item shows as the type's full name. A null item shows no text.
    /// </summary>
    private readonly ListBox _types = new()
    {
        Height = 320d,
        ItemTemplate = new FuncDataTemplate<Type>((type, _) => new TextBlock { Text = type is null ? null : type.FullName }),
    };
    private readonly TextBlock _argumentsLabel = new() { Text = UIElements.TypeBrowser_GenericTypeArguments };
    private readonly TextBox _arguments = new();
    private readonly Button _select = new() { Content = UIElements.TypeBrowser_SelectType, IsDefault = true };
    private readonly Button _cancel = new() { Content = UIElements.RenameVariableView_Cancel, IsCancel = true };

    public TypeBrowserWindow()
    {
        Title = UIElements.TypeBrowser_WindowTitle;
        Width = 560d;
        // The width stays at 560 and only the height follows the content, so the window grows when
        // the arguments row appears.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Content = new StackPanel
        {
            Margin = new Thickness(16d),
            Spacing = 8d,
            Children =
            {
                _search,
                _types,
                _argumentsLabel,
                _arguments,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right, Children = { _select, _cancel } },
            },
        };

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.SearchText, v => v._search.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.FoundTypes, v => v._types.ItemsSource).DisposeWith(d);
            // Two-way: picking a list item sets SelectedType, and a selection made by the view
            // model shows in the list.
            this.Bind(ViewModel, vm => vm.SelectedType, v => v._types.SelectedItem).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsGenericTypeSelected, v => v._argumentsLabel.IsVisible).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsGenericTypeSelected, v => v._arguments.IsVisible).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.GenericArgumentsText, v => v._arguments.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CreateCommand, v => v._select).DisposeWith(d);
            // A CreateCommand run that throws produces no value, so the window stays open for
            // another try.
            this.WhenAnyObservable(v => v.ViewModel!.CreateCommand).Subscribe(_ => Close(true)).DisposeWith(d);
            Observable.FromEventPattern(_cancel, nameof(Button.Click)).Subscribe(_ => Close(false)).DisposeWith(d);
        });
    }
}
