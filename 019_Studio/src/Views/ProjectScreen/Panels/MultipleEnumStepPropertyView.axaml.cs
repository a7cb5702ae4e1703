/*
 * Edits a flags-style enum step property through a flags button whose choices come from the
 * property type, with the value kept in sync both ways.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("MultipleEnumStepPropertyView")]
public partial class MultipleEnumStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{
    public MultipleEnumStepPropertyView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // One-way, because the available choices depend only on the property type.
            this.OneWayBind(ViewModel, 
                    vm => vm.StepPropertyValue.Property.Type,
                    v => v.FlagsEnumButton.ChoicesSource)
                .DisposeWith(d);

            // Two-way, so toggling flags in the button updates the view model's value.
            this.Bind(ViewModel, 
                    vm => vm.StepPropertyValue.Value,
                    v => v.FlagsEnumButton.EnumValue)
                .DisposeWith(d);
        });
    }
}
