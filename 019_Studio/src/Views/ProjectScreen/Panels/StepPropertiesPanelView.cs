using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Extensions;
using Studio.Localization;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The step properties panel, built in code like the screen around it: a row for each property of
/// the selected step, with the property's editor. An enum is chosen from a list, a [Flags] enum from
/// a list of check items; any other property is written as a C# expression in a text box (Enter or
/// leaving the box puts it on the step), and its "…" button opens the expression editor window.
/// </summary>
public class StepPropertiesPanelView : ReactiveUserControl<StepPropertiesPanelViewModel>
{
    private readonly ItemsControl _properties = new();

    public StepPropertiesPanelView()
    {
        _properties.ItemTemplate = new FuncDataTemplate<StepPropertyValueEditorViewModel>((property, _) => property is null ? null : BuildRow(property));
        Content = new ScrollViewer { Content = _properties, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled };

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Properties, v => v._properties.ItemsSource).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowPropertyEditor, ShowPropertyEditorHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ReadHotkey, ReadHotkeyHandler).DisposeWith(d);
        });
    }

    private Control BuildRow(StepPropertyValueEditorViewModel property)
    {
        var label = new TextBlock
        {
            Text = property.StepPropertyValue.Property.ScreenName,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0d, 0d, 6d, 0d),
        };
        ToolTip.SetTip(label, property.StepPropertyValue.Property.ShortDescription ?? property.StepPropertyValue.Property.ScreenName);

        Control editor = property.EditorKind switch
        {
            StepPropertyEditorKind.Enum => new EnumStepPropertyView { ViewModel = property },
            StepPropertyEditorKind.FlagsEnum => new MultipleEnumStepPropertyView { ViewModel = property },
            StepPropertyEditorKind.Hotkey => BuildHotkeyEditor(property),
            _ => BuildExpressionEditor(property),
        };

        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,3*"), Margin = new Thickness(6d, 2d) };
        Grid.SetColumn(editor, 1);
        row.Children.Add(label);
        row.Children.Add(editor);
        return row;
    }

    private Control BuildExpressionEditor(StepPropertyValueEditorViewModel property)
    {
        var isXPath = property.EditorKind == StepPropertyEditorKind.XPath;
        var text = new TextBox
        {
            Text = isXPath ? property.StepPropertyValue.XPathSettings!.XPath : property.Expression,
            IsReadOnly = isXPath || property.IsReadOnly,
            Watermark = property.StepPropertyValue.Property.TypeRepresentation,
        };
        if (!text.IsReadOnly)
        {
            text.TextChanged += (_, _) => property.Expression = text.Text;
            text.LostFocus += (_, _) => property.AcceptChangesCommand.Execute().Subscribe();
            text.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    property.AcceptChangesCommand.Execute().Subscribe();
                    e.Handled = true;
                }
            };
        }

        var open = new Button { Content = "…", Padding = new Thickness(6d, 0d), VerticalAlignment = VerticalAlignment.Stretch };
        ToolTip.SetTip(open, UIElements.PropertiesPanelControl_EditButton);
        open.Click += (_, _) => ViewModel?.EditProperty.Execute(property).Subscribe(_ => text.Text = isXPath
            ? property.StepPropertyValue.XPathSettings?.XPath
            : property.StepPropertyValue.Expression ?? property.StepPropertyValue.ValueRepresentation);

        var panel = new DockPanel();
        DockPanel.SetDock(open, Avalonia.Controls.Dock.Right);
        panel.Children.Add(open);
        panel.Children.Add(text);
        return panel;
    }

    /// <summary>A hotkey property: its combination, read-only, and a button that captures a new one from the keys pressed.</summary>
    private Control BuildHotkeyEditor(StepPropertyValueEditorViewModel property)
    {
        var text = new TextBox { Text = property.Expression, IsReadOnly = true, Watermark = property.StepPropertyValue.Property.TypeRepresentation };
        var capture = new Button { Content = "…", Padding = new Thickness(6d, 0d), VerticalAlignment = VerticalAlignment.Stretch, IsEnabled = !property.IsReadOnly };
        ToolTip.SetTip(capture, UIElements.HotkeyReaderView_Title);
        capture.Click += (_, _) => ViewModel?.CaptureHotkey.Execute(property).Subscribe(_ => text.Text = property.Expression);

        var panel = new DockPanel();
        DockPanel.SetDock(capture, Avalonia.Controls.Dock.Right);
        panel.Children.Add(capture);
        panel.Children.Add(text);
        return panel;
    }

    private IObservable<Unit> ReadHotkeyHandler(IInteractionContext<Unit, BR.Core.HotkeyArguments?> interaction)
        => Observable.FromAsync(async () =>
        {
            var reader = new Studio.Views.ProjectScreen.Tools.HotkeyReaderView();
            // The reader hears the keys only while something in it has the focus.
            reader.Opened += (_, _) =>
            {
                reader.Focusable = true;
                reader.Focus();
            };
            if (TopLevel.GetTopLevel(this) is Window owner)
            {
                reader.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                await reader.ShowDialog(owner);
            }
            else
            {
                var closed = new TaskCompletionSource();
                reader.Closed += (_, _) => closed.TrySetResult();
                reader.Show();
                await closed.Task;
            }

            interaction.SetOutput(reader.HotkeyArguments);
        }, RxApp.MainThreadScheduler);

    private IObservable<Unit> ShowPropertyEditorHandler(IInteractionContext<PropertyEditorScreenViewModel, Unit> interaction)
        => Observable.FromAsync(async () =>
        {
            await PropertyEditorWindow.ShowAsync(TopLevel.GetTopLevel(this) as Window, interaction.Input);
            interaction.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);
}

/// <summary>
/// The window of a step property's editor (PropertyEditorScreenView): its title names the property,
/// the script and the step (with "* " while there are changes); it closes when the changes are
/// accepted, and closing it with changes asks whether to save them.
/// </summary>
public class PropertyEditorWindow : ReactiveWindow<PropertyEditorScreenViewModel>, IEditorView
{
    public PropertyEditorWindow()
    {
        Width = 900d;
        Height = 560d;
        this.WhenActivated(d =>
        {
            if (ViewModel is not { } screen)
            {
                return;
            }

            this.BindWindowTitleToEditorName(screen)?.DisposeWith(d);
            this.BindClosingEditorWindowLogic(this, screen)?.DisposeWith(d);
            this.BindClosingEditorDialogInteraction(screen)?.DisposeWith(d);
            this.BindForceCloseEditorWindowInteraction(screen)?.DisposeWith(d);
        });
    }

    public bool ForceClose { get; set; }

    /// <summary>Shows the editor over <paramref name="owner"/> (or on its own when there is none) until it closes.</summary>
    public static Task ShowAsync(Window? owner, PropertyEditorScreenViewModel screen)
    {
        var window = new PropertyEditorWindow
        {
            ViewModel = screen,
            Content = new PropertyEditorScreenView { ViewModel = screen },
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
        };
        if (owner is null)
        {
            var closed = new TaskCompletionSource();
            window.Closed += (_, _) => closed.TrySetResult();
            window.Show();
            return closed.Task;
        }

        return window.ShowDialog(owner);
    }
}
