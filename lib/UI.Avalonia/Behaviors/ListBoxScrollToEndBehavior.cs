using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;

namespace UI.Behaviors
{
    /// <summary>Scrolls the last item of a ListBox into view whenever items are added to it.</summary>
    public class ListBoxScrollToEndBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.Items.CollectionChanged += OnItemsChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.Items.CollectionChanged -= OnItemsChanged;
            }

            base.OnDetaching();
        }

        private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            // Waits for the layout, so the new item has its container and its place.
            Dispatcher.UIThread.Post(() =>
            {
                if (AssociatedObject is { ItemCount: > 0 } listBox)
                {
                    listBox.ScrollIntoView(listBox.ItemCount - 1);
                }
            }, DispatcherPriority.Background);
        }
    }
}
