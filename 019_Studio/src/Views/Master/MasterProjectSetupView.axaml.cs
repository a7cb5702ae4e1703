/*
 * Shows the master project setup window. On activation it binds the view model's router to the
 * routed view host, binds the create and select project commands to their buttons, and closes the
 * window when Escape is pressed. Each binding is disposed when the window deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.Master;

namespace Studio.Views.Master;

public partial class MasterProjectSetupView : ReactiveWindow<MasterProjectSetupViewModel>
{
    public MasterProjectSetupView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel,
                    vm => vm.Router,
                    v => v.RoutedViewHost.Router)
                .DisposeWith(d);
            this.BindCommand(ViewModel,
                vm => vm.CreateProject,
                v => v.createProjectButton)
            .DisposeWith(d);
            
            this.BindCommand(ViewModel,
                vm => vm.SelectProject,
                v => v.selectProjectButton)
                .DisposeWith(d);

            // Including Bubble lets Escape pressed inside a focused child control reach the
            // window. Closing with false passes false as the dialog result.
            this.GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                .Where(args => args.Key == Key.Escape)
                .Subscribe(_ => Close(false))
                .DisposeWith(d);
        });
    }
}
