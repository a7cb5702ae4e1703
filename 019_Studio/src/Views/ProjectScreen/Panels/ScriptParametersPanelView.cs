using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using BR.Logic;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The script parameters panel, built in code like the screen around it: a row for each parameter
/// of the active script with its name and its type (ScriptParameterTypeView, whose last item opens
/// the type browser).
/// </summary>
public class ScriptParametersPanelView : ReactiveUserControl<ScriptParametersPanelViewModel>
{
    private readonly ItemsControl _parameters = new();

    public ScriptParametersPanelView()
    {
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), Margin = new Thickness(6d, 2d) };
        var typeHeader = new TextBlock { Text = UIElements.UserVariablesPanel_ColumnType, FontWeight = Avalonia.Media.FontWeight.SemiBold };
        Grid.SetColumn(typeHeader, 1);
        header.Children.Add(new TextBlock { Text = UIElements.UserVariablesPanel_ColumnName, FontWeight = Avalonia.Media.FontWeight.SemiBold });
        header.Children.Add(typeHeader);

        _parameters.ItemTemplate = new FuncDataTemplate<Parameter>((parameter, _) => parameter is null ? null : BuildRow(parameter));
        var panel = new DockPanel();
        DockPanel.SetDock(header, Avalonia.Controls.Dock.Top);
        panel.Children.Add(header);
        panel.Children.Add(new ScrollViewer { Content = _parameters });
        Content = panel;

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Parameters, v => v._parameters.ItemsSource).DisposeWith(d);
        });
    }

    private Control BuildRow(Parameter parameter)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), Margin = new Thickness(6d, 2d) };
        var type = new ScriptParameterTypeView { ViewModel = parameter };
        // A type the user picks is a change of the script.
        var shown = parameter.Type;
        type.TypesComboBox.SelectionChanged += (_, _) =>
        {
            if (parameter.Type != shown && ViewModel?.Document is { } document)
            {
                shown = parameter.Type;
                document.IsDirty = true;
            }
        };
        Grid.SetColumn(type, 1);
        row.Children.Add(new TextBlock { Text = parameter.Name, VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(type);
        return row;
    }
}
