/*
 * Base for small windows that ask for one text. A subclass passes the title, the label, the accept
 * text and two expressions: one picks the view model's string property, the other its accept
 * command. The constructor builds the layout and wires both while the window is active, and the
 * window returns true only after the command has produced a value.
 */
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>
/// A dialog built in code that asks for one text (a name, an expression): closes with true once
/// its command has run, with false on Cancel.
/// </summary>
public abstract class TextInputWindow<TViewModel> : ReactiveWindow<TViewModel> where TViewModel : class
{
    private readonly TextBlock _label = new();
    private readonly TextBox _text = new() { Name = "textBox" };
    private readonly Button _accept = new() { IsDefault = true };
    private readonly Button _cancel = new() { Content = UIElements.CreateUserTemplate_Cancel, IsCancel = true };

    /// <summary>The line above the text box.</summary>
    public string? Label
    {
        get => _label.Text;
        set => _label.Text = value;
    }

    protected TextInputWindow(string title, string label, string acceptText,
        Expression<Func<TViewModel, string?>> text, Expression<Func<TViewModel, ReactiveCommand<Unit, Unit>?>> accept)
    {
        Title = title;
        Label = label;
        _accept.Content = acceptText;
        // The window follows its content, and the MinWidth of 320 below keeps it from getting
        // narrower than that.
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
                _label,
                _text,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right, Children = { _accept, _cancel } },
            },
        };

        this.WhenActivated(d =>
        {
            // ReactiveUI uses the text expression as a two-way binding path, so it must be a plain
            // property access on the view model.
            this.Bind(ViewModel, text, v => v._text.Text).DisposeWith(d);
            this.BindCommand(ViewModel, accept, v => v._accept).DisposeWith(d);
            // The accept expression is compiled to read the command from each view model. A null
            // view model or command is skipped, and Switch follows only the latest command, so a
            // run of an earlier command can no longer close the window.
            this.WhenAnyValue(v => v.ViewModel).WhereNotNull().Select(accept.Compile()).WhereNotNull()
                .Select(command => command.AsObservable()).Switch()
                .Subscribe(_ => Close(true)).DisposeWith(d);
            // Cancel closes the window with false, and never runs the command.
            _cancel.Click += (_, _) => Close(false);
        });
    }
}
