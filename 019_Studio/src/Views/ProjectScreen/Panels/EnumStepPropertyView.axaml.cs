/*
 * Edits a single enum-valued step property through a combo box. On activation, the property's enum
 * type fills the list with display strings, the current value is shown as the selected display
 * string, and each selection is converted back to an enum and written to the view model; all three
 * subscriptions end on deactivation.
 */
using Avalonia.Markup.Xaml;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("EnumStepPropertyView")]
public partial class EnumStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{
    public EnumStepPropertyView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.WhenAnyValue(v => v.ViewModel!.StepPropertyValue.Property.Type)
                .Select(BR.Enums.EnumHelper.GetDisplayValues)
                .Subscribe(itemsForDisplay => { EnumComboBox.ItemsSource = itemsForDisplay; })
                .DisposeWith(d);

            // The stored value is cast to Enum, so this path expects the property value to be an
            // enum instance.
            this.WhenAnyValue(v => v.ViewModel!.StepPropertyValue.Value)
                .Cast<Enum>()
                .Select(BR.Enums.EnumHelper.GetDisplayValue)
                .BindTo(this, v => v.EnumComboBox.SelectedItem)
                .DisposeWith(d);

            // Reruns when either the type or the selection changes, so a new type reconverts the
            // current display string against it.
            this.WhenAnyValue(v => v.ViewModel!.StepPropertyValue.Property.Type,
                    v => v.EnumComboBox.SelectedItem,
                    (type, item) => BR.Enums.EnumHelper.ConvertFromDisplayValue((string)item!, type))
                .BindTo(this, v => v.ViewModel!.StepPropertyValue.Value)
                .DisposeWith(d);
        });
    }
}
