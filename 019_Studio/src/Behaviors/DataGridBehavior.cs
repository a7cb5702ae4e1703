using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;

namespace Studio.Behaviors
{
    /// <summary>
    /// Attached behavior that mirrors a DataGrid's multi-selection into a bound IList, adding and
    /// removing items as the grid's selection changes.
    /// </summary>
    public class DataGridBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<IList> SelectedItemsProperty =
                AvaloniaProperty.RegisterAttached<DataGridBehavior, DataGrid, IList>(
                "SelectedItems");

        private static readonly ConditionalWeakTable<DataGrid, EventHandler<SelectionChangedEventArgs>> Handlers = new();

        static DataGridBehavior()
        {
            // Runs once per type; every change of the attached value, including reset to null,
            // routes through the handler.
            SelectedItemsProperty.Changed.Subscribe(x => HandleSelectedItemsChanged(x.Sender, x.NewValue.GetValueOrDefault()));
        }

        public static void SetSelectedItems(AvaloniaObject element, object parameter)
            => element.SetValue(SelectedItemsProperty, parameter);

        public static object GetSelectedItems(AvaloniaObject element)
            => element.GetValue(SelectedItemsProperty);

        private static void RemoveStoredHandler(DataGrid dataGrid)
        {
            if (Handlers.TryGetValue(dataGrid, out var handler))
            {
                dataGrid.RemoveHandler(DataGrid.SelectionChangedEvent, handler);
                Handlers.Remove(dataGrid);
            }
        }

        private static void HandleSelectedItemsChanged(AvaloniaObject sender, IList selectedItemsList)
        {
            if (sender is DataGrid dataGrid)
            {
                //No source to bind to, so just use generic listening and update the list directly from the
                //event args.
                //https://stackoverflow.com/q/31580053/4584794

                //Remove handler if null
                if (selectedItemsList is null)
                {
                    RemoveStoredHandler(dataGrid);
                }
                //Set handler if initial object is not null
                else
                {
                    RemoveStoredHandler(dataGrid);
                    EventHandler<SelectionChangedEventArgs> handler = OnDataGridSelectionChanged;
                    Handlers.Add(dataGrid, handler);
                    dataGrid.AddHandler(DataGrid.SelectionChangedEvent, handler);
                }
            }

            // Local function capturing selectedItemsList, so each attached list gets its own
            // delegate instance; the delegate that was added is stored per grid so that the same
            // instance is removed later.
            void OnDataGridSelectionChanged(object? source, SelectionChangedEventArgs e)
            {
                //Don't continue if no result set yet.
                if (selectedItemsList is null)
                {
                    return;
                }

                //Using backing list, update for added and removed items. This is possible as the selectedItemsList and its
                //underlying data are the same object and reference.
                foreach (var item in e.AddedItems)
                {
                    // Guards against duplicates when the list already holds an item, e.g. one the
                    // view model pre-filled before binding.
                    if (!selectedItemsList.Contains(item))
                    {
                        selectedItemsList.Add(item);
                    }
                }

                // Removal runs after additions; IList.Remove on an item not in the list does
                // nothing, so stale events are harmless.
                foreach (var item in e.RemovedItems)
                {
                    selectedItemsList.Remove(item);
                }
            }
        }
    }
}
