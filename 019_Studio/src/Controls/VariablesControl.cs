using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using BR.Engine;
using Studio.Assistive.Items;

namespace Studio.Controls;

/// <summary>
/// The variables of a step's context, each with its type, sorted by name. An editor beside it
/// inserts a variable on a double tap of its row (the row's DataContext is its <see cref="VariableElement"/>).
/// </summary>
public class VariablesControl : UserControl
{
    public static readonly DirectProperty<VariablesControl, Context?> ContextProperty =
        AvaloniaProperty.RegisterDirect<VariablesControl, Context?>(nameof(Context), o => o.Context, (o, v) => o.Context = v);

    private readonly ListBox _list = new()
    {
        ItemTemplate = new FuncDataTemplate<VariableElement>((_, _) => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6d,
            Children =
            {
                new TextBlock { [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(VariableElement.Name)), FontWeight = Avalonia.Media.FontWeight.SemiBold },
                new TextBlock { [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(VariableElement.TypeRepresentation)) },
            },
        }),
    };

    private Context? _context;

    public VariablesControl()
    {
        Content = _list;
    }

    public Context? Context
    {
        get => _context;
        set
        {
            if (SetAndRaise(ContextProperty, ref _context, value))
            {
                _list.ItemsSource = value?.Variables.OrderBy(v => v.Name).Select(v => new VariableElement(v)).ToList();
            }
        }
    }

    /// <summary>The variables shown.</summary>
    public IEnumerable<VariableElement> Items => _list.ItemsSource?.OfType<VariableElement>() ?? Enumerable.Empty<VariableElement>();
}
