/*
 * Lets a grid row switch an XPath attribute between C# and plain text editing with a toggle bound
 * to IsCSharpExpression, whose tooltip names the mode to switch to; the control shows only while
 * its row is hovered or in C# mode.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using BR.XPath;
using ReactiveUI;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
///  Компонент панели свойств для редактирования выражения XPath.
/// </summary>
[ViewContract("XPathAttributeEditModeView")]
public partial class XPathAttributeEditModeView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeEditModeView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Two-way, so clicking the toggle writes the flag back to the attribute.
            this
                .Bind(ViewModel, vm => vm.IsCSharpExpression, v => v.edidorModeToggle.IsChecked)
                .DisposeWith(d);
            
            this
                .WhenAnyValue(x => x.ViewModel.IsCSharpExpression)
                .Subscribe(isCSharp =>
                {
                    ToolTip.SetTip(edidorModeToggle, isCSharp
                ? UIElements.PropertyEditor_XPathAttributes_SwitchToTextEditor
                : UIElements.PropertyEditor_XPathAttributes_SwitchToCodeEditor);
                })
                .DisposeWith(d);

            // Combined with OR: a text-mode row shows the toggle only under the pointer, while a
            // C# row keeps it visible at all times.
            this
                .FindAncestorOfType<DataGridRow>()
                .WhenAnyValue(row => row.IsPointerOver)
                .CombineLatest(
                    this.WhenAnyValue(v => v.ViewModel.IsCSharpExpression),
                    (isSelected, isCode) => isSelected || isCode)
                .BindTo(this, v => v.IsVisible)
                .DisposeWith(d);
        });
    }
}
