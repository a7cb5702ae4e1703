/*
 * Binds the property editor's view model to this panel while it is active. The router drives the
 * embedded view host, and the switch-editor button is shown only while its command can execute.
 * The switch and OK buttons run their commands, and the hosting window closes on Escape or when
 * the accept command produces a result. Information and error interactions are answered with
 * dialogs on that window, shown on the main thread.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Interactions;
using Studio.ViewModels.Editors;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("PropertyEditorScreenView")]
public partial class PropertyEditorScreenView : ReactiveUserControl<PropertyEditorScreenViewModel>
{
  public PropertyEditorScreenView()
  {
    InitializeComponent();

    // Each binding and handler registration is disposed on deactivation, so reactivating the view
    // wires them again instead of piling up extra handlers on the shared interactions.
    this.WhenActivated
    (
      block: disposables =>
      {
        // Router binding
        this
          .OneWayBind(ViewModel,
            vm => vm.Router,
            v => v.viewHost.Router)
          .DisposeWith(disposables);

        // Switch editor button visibility binding
        this
          .WhenAnyValue(v => v.ViewModel.SwitchEditorMode,
            command => command?.CanExecute ?? Observable.Return(false))
          .Switch()
          .BindTo
          (
            this,
            v => v.switchEditorButton.IsVisible
          )
          .DisposeWith(disposables);

        // Command wiring
        this
          .BindCommand
          (
            viewModel: ViewModel,
            propertyName: vm => vm.SwitchEditorMode,
            controlName: v => v.switchEditorButton
          )
          .DisposeWith(disposables);

        // The OK button runs AcceptChangesCommand, and the close subscription below listens to
        // that command's results, so a click that completes the command also closes the window.
        this
          .BindCommand
          (
            viewModel: ViewModel,
            propertyName: vm => vm.AcceptChangesCommand,
            controlName: v => v.okButton
          )
          .DisposeWith(disposables);

        // Escape key or accepted changes close the window
        this.GetWindow()
          .GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
          .Where(e => e.Key == Key.Escape)
          .Select(_ => Unit.Default)
          .Merge(this
            .WhenAnyObservable(v => v.ViewModel!.AcceptChangesCommand))
          .Subscribe(_ => this.GetWindow().Close())
          .DisposeWith(disposables);

        // Message interactions
        MessageInteractions.Information
          .RegisterHandler(interaction =>
          {
            // Observable.Start runs the action on the main-thread scheduler, where the window can
            // be touched, and emits a single Unit once it finishes.
            return
              Observable
                .Start
                (
                  () =>
                  {
                    var window = this.GetWindow();

                    // The dialog is started but not awaited, so the handler returns without
                    // waiting for the user.
                    window.ShowAsync(
                      text: interaction.Input,
                      caption: window.Title);

                    // Setting the output marks the interaction as handled, so the code that raised
                    // it can continue.
                    interaction.SetOutput(default);
                  },
                  scheduler: RxApp.MainThreadScheduler
                );
          })
          .DisposeWith(disposables);

        MessageInteractions.UnhandledObservableError
          .RegisterHandler(interaction =>
          {
            return
              Observable
                .Start
                (
                  () =>
                  {
                    var window = this.GetWindow();

                    window.ShowErrorAsync(
                      text:
                        interaction.Input,
                      caption:
                        window.Title);

                    interaction.SetOutput(default);
                  },
                  scheduler: RxApp.MainThreadScheduler
                );
          })
          .DisposeWith(disposables);
      }
    );
  }
}
