/*
 * Turns raw pointer input into a drag-start signal, so a press counts as a drag only after the
 * pointer keeps moving.
 */
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Reactive.Linq;

namespace Studio;

internal static class InputElementExtensions
{
	/// <summary>
	/// Each press opens a window of move events that closes on release or double-tap. The press is
	/// emitted when the eleventh move arrives inside that window, so clicks and double-clicks emit
	/// nothing.
	/// </summary>
	internal static IObservable<PointerPressedEventArgs?> GetDraggingPressObservable(this Avalonia.Interactivity.Interactive element, RoutingStrategies routingStrategies = RoutingStrategies.Direct | RoutingStrategies.Bubble)
		=> from args in element.GetObservable(InputElement.PointerPressedEvent, routingStrategies)
		   from endArgs in element
				.GetObservable(InputElement.PointerMovedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
				.TakeUntil(element
					.GetObservable(InputElement.DoubleTappedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble, true)
					.Select(_ => (PointerReleasedEventArgs?)null)
					.Merge(element.GetObservable(InputElement.PointerReleasedEvent, routingStrategies)))
				.Skip(10)
				.Take(1)
		   select args;
}
