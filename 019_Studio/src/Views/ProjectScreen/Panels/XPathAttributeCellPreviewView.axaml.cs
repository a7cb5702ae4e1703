/*
 * Shows an XPath attribute's value in a grid cell, plus an error icon when the enclosing
 * XPathPropertyEditorView's analysis errors include one for this attribute; the icon's tooltip
 * carries that error's message.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Avalonia.VisualTree;
using BR.XPath;
using BR.XPath.Errors;
using UI.Controls;

namespace Studio.Views.ProjectScreen.Panels;

public partial class XPathAttributeCellPreviewView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeCellPreviewView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Value, v => v.valueTextBlock.Text)
                .DisposeWith(d);

            // Picks the first analysis error whose Attribute is this cell's view model, or null
            // when none matches.
            var errorsChanges = this
                .FindAncestorOfType<XPathPropertyEditorView>()
                .WhenAnyValue(v => v.ViewModel.ContextAnalyzeErrors)
                .WhereNotNull()
                .Select(errors => errors.FirstOrDefault(error => error.Attribute == ViewModel));

            errorsChanges
                .Select(error => error is not null )
                .BindTo(this, v => v.errorIcon.IsVisible)
                .DisposeWith(d);

            // Only matching errors reach the tooltip; with none, the icon is hidden instead.
            errorsChanges
                .WhereNotNull()
                .Select(error => error.Message)
                .Subscribe(message => ToolTip.SetTip(errorIcon, message))
                .DisposeWith(d);
        });
    }
}
