/*
 * Lists an object's properties in a grid and, when the view model asks to browse one property,
 * opens a separate explorer window for that property's value. The grid binding and the interaction
 * handler exist only while the view is activated and are disposed on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using BR;
using ReactiveUI;
using Studio.Helpers;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser
{
    public partial class ObjectPropertyBrowserView : ReactiveUserControl<ObjectPropertyBrowserViewModel>
    {
        public ObjectPropertyBrowserView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Properties, v => v.PropertiesDataGrid.ItemsSource).DisposeWith(d);
                this.BindInteraction(ViewModel, vm => vm.ShowObjectBrowser, context =>
                {
                    // Running on the main thread scheduler keeps window creation and display on
                    // the UI thread.
                    return Observable.Start(() =>
                    {
                        var viewModel = context.Input;
                        var window = ObjectBrowserWindowCreator.Create(new ObjectExplorerViewModel(viewModel.Value!), this.GetWindow());
                        // The title reads as the property name followed by its type representation
                        // in parentheses.
                        window.Title = viewModel.Name + " (" + viewModel.Type.Representation() + ")";
                        window.Show(this.GetWindow());

                        // Setting the output marks the interaction as handled, which completes the
                        // view model's pending request.
                        context.SetOutput(Unit.Default);
                    }, RxApp.MainThreadScheduler);
                }).DisposeWith(d);
            });
        }
    }
}
