/*
 * Hosts the editor for one XPath attribute by passing the attribute on as the inner view host's
 * view model. Its IsCSharpExpression flag picks the view contract, so the host resolves either an
 * expression editor or a plain value editor.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels;

public partial class XPathAttributeCellEditHostView : ReactiveUserControl<BR.XPath.XPathAttribute>
{
  public XPathAttributeCellEditHostView()
  {
    InitializeComponent();
    this.WhenActivated
    (
      block: disposables =>
      {
        this
          .WhenAnyValue(v => v.ViewModel)
          .BindTo(this, v => v.viewHost.ViewModel)
          .DisposeWith(disposables);

        // When the flag changes, the contract changes, and the host swaps to the matching editor
        // view.
        this
          .OneWayBind(this.ViewModel,
            vm => vm.IsCSharpExpression,
            v => v.viewHost.ViewContract,
            isExpression => isExpression
              ? "XPathAttributeExpressionEditorView"
              : "XPathAttributeValueEditorView")
          .DisposeWith(disposables);
      }
    );

  }
}
