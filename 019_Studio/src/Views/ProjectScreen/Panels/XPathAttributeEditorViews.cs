using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using BR.XPath;
using ReactiveUI;
using Studio.Controls.Editors;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>The editing cell of an XPath attribute whose value is text.</summary>
[ViewContract("XPathAttributeValueEditorView")]
public class XPathAttributeValueEditorView : ReactiveUserControl<XPathAttribute>
{
    private readonly TextBox _value = new();

    public XPathAttributeValueEditorView()
    {
        Content = _value;
        this.WhenActivated(d => this.Bind(ViewModel, vm => vm.Value, v => v._value.Text).DisposeWith(d));
    }
}

/// <summary>
/// The editing cell of an XPath attribute whose value is a C# expression: the code editor, with
/// completion from the context of the step whose XPath is edited.
/// </summary>
[ViewContract("XPathAttributeExpressionEditorView")]
public class XPathAttributeExpressionEditorView : ReactiveUserControl<XPathAttribute>
{
    private readonly CodeEditor _value = new() { ShowLineNumbers = false, MinHeight = 24d };

    public XPathAttributeExpressionEditorView()
    {
        Content = _value;
        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.Value, v => v._value.Document.Text).DisposeWith(d);
            if (this.FindAncestorOfType<XPathPropertyEditorView>()?.ViewModel is { } editor)
            {
                _value.ScriptContext = editor.ScriptContext;
                _value.ScriptDocument = editor.ScriptDocument;
                _value.StepPropertyValue = editor.StepPropertyValue;
            }
        });
    }
}
