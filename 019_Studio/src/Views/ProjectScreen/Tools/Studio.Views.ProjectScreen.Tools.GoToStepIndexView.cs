/*
 * Lets the user pick a step index inside the view model's MinIndex to MaxIndex range. On
 * activation it binds the help text and the up-down limits to that range, binds the typed text
 * two-way to StepIndex, and closes the window with true after ConfirmCommand runs or false on
 * cancel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Tools
{
    public partial class GoToStepIndexView : ReactiveWindow<GoToStepIndexViewModel>
    {
        public GoToStepIndexView()
        {
            InitializeComponent();

            // Every binding is disposed with d when the window deactivates.
            this.WhenActivated(d =>
            {
                // Reformats whenever either limit changes: min 0 and max 12 fill the format's two
                // placeholders.
                this.WhenAnyValue(v => v.ViewModel.MinIndex, v => v.ViewModel.MaxIndex,
                    (min, max) => string.Format(UIElements.GoToStepIndexView_HelpText_Format, min, max))
                    .BindTo(this, v => v.goToHelpTextBlock.Text)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.MinIndex, v => v.stepIndexUpDown.Minimum, minIndex => Convert.ToDecimal(minIndex))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.MaxIndex, v => v.stepIndexUpDown.Maximum, maxindex => (decimal)Convert.ToInt32(maxindex))
                    .DisposeWith(d);

                // Binds the control's text rather than its numeric value.
                this.Bind(ViewModel,
                    vm => vm.StepIndex,
                    v => v.stepIndexUpDown.Text)
                .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.ConfirmCommand, v => v.confirmButton)
                    .DisposeWith(d);

                // The window's result comes from whichever fires first.
                Observable.Merge(
                    this.WhenAnyObservable(v => v.ViewModel.ConfirmCommand).Select(_ => true),
                    cancelButton.GetObservable(Button.ClickEvent).Select(_ => false))
                    .Subscribe(dialogResult =>
                    {
                        Close(dialogResult);
                    })
                    .DisposeWith(d);

                // Lets the user type an index at once.
                stepIndexUpDown.Focus();
            });
        }
    }
}
