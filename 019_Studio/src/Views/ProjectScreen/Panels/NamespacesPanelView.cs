/*
 * Lays out a bar with a name box and add and delete buttons above a list of namespace strings. On
 * activation it binds the list one-way, the selection and the typed name two-way, and the buttons
 * to the add and delete commands. Through those bindings each button is enabled only when its
 * command can execute.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The namespaces panel, built in code like the screen around it: the active script's namespaces,
/// a box and button that add one, and a button that deletes the selected one.
/// </summary>
public class NamespacesPanelView : ReactiveUserControl<NamespacesPanelViewModel>
{
    private readonly TextBox _newNamespace = new() { MinWidth = 120d };
    private readonly Button _add = new() { Content = UIElements.NamespacesPanelView_AddButton_Label };
    private readonly Button _delete = new() { Content = UIElements.NamespacesPanelView_DeleteButton_Label };
    private readonly ListBox _namespaces = new();

    public NamespacesPanelView()
    {
        // The items are plain strings, so the template binds the whole item with the path ".".
        _namespaces.ItemTemplate = new FuncDataTemplate<string>((_, _) => new TextBlock { [!TextBlock.TextProperty] = new Binding(".") });
        ToolTip.SetTip(_add, UIElements.NamespacesPanelView_AddButton_ToolTip);
        var bar = new DockPanel { Margin = new Avalonia.Thickness(4d), LastChildFill = true };
        // Delete is docked right first and Add next, so Add sits left of Delete. Because
        // LastChildFill is set, the name box, added last, fills the remaining width.
        DockPanel.SetDock(_delete, Avalonia.Controls.Dock.Right);
        DockPanel.SetDock(_add, Avalonia.Controls.Dock.Right);
        bar.Children.Add(_delete);
        bar.Children.Add(_add);
        bar.Children.Add(_newNamespace);
        var panel = new DockPanel();
        DockPanel.SetDock(bar, Avalonia.Controls.Dock.Top);
        // The bar is docked on top, so the namespace list, added last, fills the rest of the
        // panel.
        panel.Children.Add(bar);
        panel.Children.Add(_namespaces);
        Content = panel;

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Namespaces, v => v._namespaces.ItemsSource).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedNamespace, v => v._namespaces.SelectedItem).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.NewNamespace, v => v._newNamespace.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.AddNamespace, v => v._add).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.DeleteNamespace, v => v._delete).DisposeWith(d);
        });
    }
}
