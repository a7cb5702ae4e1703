/*
 * Shows a view model's object as text in a read-only style text box, with a checkbox that toggles
 * word wrapping, and wires these bindings only while the view is active.
 */
using Avalonia.Controls;
using Avalonia.Media;
using ReactiveUI;
using Avalonia.ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools;
using System.Reactive.Disposables.Fluent;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

/// <summary>
/// View for displaying object details.
/// </summary>
[ReactiveUI.ViewContract("ObjectTextRepresentation")]
public partial class ObjectRepresentationTextView : ReactiveUserControl<ObjectRepresentationViewModel>
{
    public ObjectRepresentationTextView()
    {
        InitializeComponent();

        // Each binding is disposed with d when the view deactivates, so reactivation does not
        // stack duplicate bindings.
        this.WhenActivated(d =>
        {
            // Two-way binding: checking the box updates EnableWordWrap, which also drives
            // TextWrapping below.
            this.Bind(ViewModel, vm => vm.EnableWordWrap, v => v.EnableWordWrapCheckBox.IsChecked)
                .DisposeWith(d);
            
            // A null object yields null text through the null-conditional ToString.
            this.OneWayBind(ViewModel,
                    vm => vm.ObjectToRepresent,
                    v => v.ObjectRepresentationTextBox.Text,
                    obj => obj?.ToString())
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                    vm => vm.EnableWordWrap,
                    v => v.ObjectRepresentationTextBox.TextWrapping,
                    wrap => wrap ? TextWrapping.Wrap : TextWrapping.NoWrap)
                .DisposeWith(d);
        });
    }
}
