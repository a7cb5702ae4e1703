/*
 * Builds an XPath editor in code: a list of the XPath's nodes, each with a check box bound to
 * IsEnabled, a grid of the selected node's attributes, and the whole XPath as text beneath them.
 * Selecting a node in the list sets the view model's SelectedNode, which fills the grid. The text
 * block reads XPath again each time the settings object raises PropertyChanged.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.ReactiveUI;
using BR.XPath;
using ReactiveUI;
using Studio.ViewModels.Editors;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The editor window's XPath page, built in code: the XPath's steps (each can be switched off), the
/// attributes of the selected step in a grid (the value cell shows an error marker when its C#
/// expression does not compile; editing it gives a text box or, in C# mode, the code editor), and
/// the XPath as text.
/// </summary>
public class XPathPropertyEditorView : ReactiveUserControl<XPathPropertyEditorViewModel>
{
    /// <summary>
    /// Each check box's bindings have no source of their own, so they resolve against the item's
    /// data context, the XPathNode.
    /// </summary>
    private readonly ListBox _nodes = new()
    {
        ItemTemplate = new FuncDataTemplate<XPathNode>((_, _) => new CheckBox
        {
            [!Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty] = new Binding(nameof(XPathNode.IsEnabled)),
            [!ContentControl.ContentProperty] = new Binding(nameof(XPathNode.Name)),
        }),
    };

    /// <summary>
    /// The columns are declared by hand. The value column swaps its preview cell for an edit host
    /// while a cell is being edited.
    /// </summary>
    private readonly DataGrid _attributes = new()
    {
        AutoGenerateColumns = false,
        CanUserSortColumns = false,
        HeadersVisibility = DataGridHeadersVisibility.Column,
        Columns =
        {
            new DataGridTemplateColumn
            {
                // The first column has no header and is 28 pixels wide; it holds each attribute's
                // XPathAttributeEditModeView.
                Width = new DataGridLength(28d),
                CellTemplate = new FuncDataTemplate<XPathAttribute>((attribute, _) => new XPathAttributeEditModeView { ViewModel = attribute }),
            },
            new DataGridTextColumn { Header = "@", Binding = new Binding(nameof(XPathAttribute.Name)), Width = new DataGridLength(1d, DataGridLengthUnitType.Star) },
            new DataGridTemplateColumn
            {
                Header = "=",
                Width = new DataGridLength(2d, DataGridLengthUnitType.Star),
                CellTemplate = new FuncDataTemplate<XPathAttribute>((attribute, _) => new XPathAttributeCellPreviewView { ViewModel = attribute }),
                CellEditingTemplate = new FuncDataTemplate<XPathAttribute>((attribute, _) => new XPathAttributeCellEditHostView { ViewModel = attribute }),
            },
        },
    };

    private readonly TextBlock _xPath = new() { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Thickness(0d, 6d, 0d, 0d) };

    public XPathPropertyEditorView()
    {
        // The grid's look, in case the application's styles do not bring it.
        Styles.Add(new StyleInclude(new Uri("avares://Studio/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });

        // The node list takes a quarter of the width and the grid three quarters (1* and 3*). The
        // XPath text sits in the Auto row below, spanning both columns.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("1*,3*"), RowDefinitions = new RowDefinitions("*,Auto") };
        Grid.SetColumn(_attributes, 1);
        Grid.SetRow(_xPath, 1);
        Grid.SetColumnSpan(_xPath, 2);
        layout.Children.Add(_nodes);
        layout.Children.Add(_attributes);
        layout.Children.Add(_xPath);
        Content = layout;

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.XPathSettings.Nodes, v => v._nodes.ItemsSource).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedNode, v => v._nodes.SelectedItem).DisposeWith(d);
            // When no node is selected, the converter yields null, which empties the grid.
            this.OneWayBind(ViewModel, vm => vm.SelectedNode, v => v._attributes.ItemsSource, node => node?.Attributes).DisposeWith(d);
            // Switch drops the subscription to the previous settings object when the view model
            // gets a new one, so the text follows only the current settings. StartWith shows the
            // XPath before any change is raised.
            this.WhenAnyValue(v => v.ViewModel!.XPathSettings)
                .Select(settings => Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                        h => settings.PropertyChanged += h, h => settings.PropertyChanged -= h)
                    .Select(_ => settings.XPath)
                    .StartWith(settings.XPath))
                .Switch()
                .BindTo(this, v => v._xPath.Text)
                .DisposeWith(d);
        });
    }
}
