/*
 * ReactiveUI view helpers: a two-way binding whose view-to-view-model direction is debounced, and
 * a handler that answers a file-creation interaction with a modal dialog.
 */
using Avalonia.Controls;
using ReactiveUI;
using Studio.ViewModels;
using Studio.ViewModels.Creation;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Linq.Expressions;

namespace Studio;

internal static class RxBindingExtensions
{
	internal static IReactiveBinding<TView, (object? ViewModelProperty, bool ViewProperty)> Bind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel, Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty, TimeSpan delay, IScheduler? scheduler = null) where TViewModel : class where TView : class, IViewFor
	{
		// Skip(1) drops the value present at subscription, so only later edits flow back. A value
		// is pushed only after the view property stays unchanged for the delay, then on the main
		// thread, and repeats are dropped.
		var observable = view
			 .WhenAnyValue(viewProperty)
			 .Skip(1)
			 .Throttle(delay, scheduler ?? RxApp.TaskpoolScheduler) // wait until we stop changing
			 .ObserveOn(RxApp.MainThreadScheduler)
			 .DistinctUntilChanged();

		return view.Bind(viewModel, vmProperty, viewProperty, observable);
	}

	internal static IDisposable BindFileCreationInteraction<TViewModel, TView>(this TView view, TViewModel viewModel) where TViewModel : class, IFileCreationHostInteractible where TView : Control, IViewFor
	{
		return view.BindInteraction(viewModel, vm => vm.ShowFileCreationDialogInteraction, async context =>
		{
			// The dialog view is resolved for the interaction's input view model and shown modally
			// over the host window. Its bool result becomes the interaction output.
			var resolvedView = ViewLocator.Current.ResolveView(context.Input)!;
			var dlg = resolvedView as Window;
			resolvedView.ViewModel = context.Input;
			var result = await dlg!.ShowDialog<bool>(view as Window ?? view.GetWindow());
			context.SetOutput(result);
		});
	}
}
