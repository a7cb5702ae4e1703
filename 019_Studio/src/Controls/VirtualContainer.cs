using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using UI.Flowchart.Services.Flowchart;

namespace Studio.Controls
{
    /// <summary>
    /// VirtualContainer is a control that automatically shows as many items on canvas as
    /// can fit inside its bounds, leveraging the supplied VisualFactory to generate visuals for
    /// the provided items list.
    /// VirtualContainer was designed exclusively for Studio flowcharts and
    /// does not have general purpose virtualization functionality.
    /// In order to get virtualization to work properly, you need to define the following
    /// dependency properties:
    /// * VisualFactory points to an IVisualFactory implementation
    /// * DataObjectsProvider provides the objects that the VisualFactory is aware of.
    /// </summary>
    [TemplatePart(Name = ItemsCanvasPartName, Type = typeof(Canvas))]
    public sealed class VirtualContainer : TemplatedControl
    {
        /// <summary>
        /// Defines the VisualFactoryProperty property.
        /// </summary>
        public static readonly StyledProperty<IVisualFactory> VisualFactoryProperty =
            AvaloniaProperty.Register<VirtualContainer, IVisualFactory>(nameof(VisualFactory));

        /// <summary>
        /// Gets or sets the realization quantum.
        /// How many item visuals can be realized between self-throttling checks.
        /// </summary>
        private int _realizationQuantum = MinimumQuantum;

        /// <summary>
        /// Gets or sets the virtualization quantum. 
        /// This should be more than the realization quantum, because virtualization
        /// is faster and less throttling checks are needed.
        /// </summary>
        private int _virtualizationQuantum = MinimumQuantum + 40;

        /// <summary>
        /// A change of the styled property moves the add and remove handlers to the new provider,
        /// however the value is set.
        /// </summary>
        public static readonly StyledProperty<IDataObjectsProvider> DataObjectsProviderProperty =
            AvaloniaProperty.Register<VirtualContainer, IDataObjectsProvider>(nameof(DataObjectsProvider));

        public static readonly StyledProperty<bool> IsVirtualizingProperty = AvaloniaProperty.Register<VirtualContainer, bool>(nameof(IsVirtualizing));

        /// <summary>
        /// Defines the minimum possible throttling quantum.
        /// </summary>
        private const int MinimumQuantum = 10;

        /// <summary>
        /// Defines the threshold (in milliseconds) of looping iterations in a worker for throttling.
        /// Looping is guarenteed to exceed this duration before giving control back to the UI.
        /// Set the property to zero to disable throttling.
        /// </summary>
        private const int ThrottlingLimit = 0;

        /// <summary>
        /// Defines the ideal threshold (in milliseconds) of looping iterations in a worker for throttling.
        /// Looping will try to stay as close to the IdealDuration, without ever exceeding the ThrottlingLimit.
        /// </summary>
        private const long IdealDurationMilliseconds = 10;

        /// <summary>
        /// Defines the Name of the PART_ItemsCanvas.
        /// </summary>
        private const string ItemsCanvasPartName = "PART_ItemsCanvas";

        /// <summary>
        /// Track how many items are realized so the view doesn't update too much.
        /// </summary>
        private int _itemsAdded;

        /// <summary>
        /// Track how many items are removed so the view doesn't update too much.
        /// </summary>
        private int _itemsRemoved;

        /// <summary>
        /// Gets or sets the canvas inside the VirtualContainer where all item visuals are displayed. 
        /// </summary>
        private Canvas? _itemsCanvas;

        /// <summary>
        /// Gets or sets the async operation that is used to control self-throttling.
        /// </summary>
        private DispatcherOperation? _realizeOperation;

        /// <summary>
        /// Maps item objects to the visuals that were realized for that item.
        /// </summary>
        private readonly Dictionary<object, Visual> _visualMap;

        /// <summary>
        /// Measures looping for self-throttling.
        /// </summary>
        private readonly Stopwatch _throttlingWorkerWatch;

        /// <summary>
        /// Stores realization methods that ensure a step gets realized after some throttling.
        /// Realization is forced at the end of the throttling loop.
        /// </summary>
        private readonly Queue<Action> _realizationDelegates;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualContainer"/> class.
        /// </summary>
        public VirtualContainer()
        {
            _visualMap                = new Dictionary<object, Visual>();
            _throttlingWorkerWatch    = new Stopwatch();
            _realizationDelegates = new Queue<Action>();
        }

        /// <summary>
        /// Any change of IsVirtualizing restarts realization, so the visible set switches between
        /// the visible items and all items.
        /// </summary>
        static VirtualContainer()
        {
            IsVirtualizingProperty.Changed.AddClassHandler<VirtualContainer>(HandleIsVirtualizingChanged);
            DataObjectsProviderProperty.Changed.AddClassHandler<VirtualContainer>(HandleDataObjectsProviderChanged);
        }

        /// <summary>
        /// Gets or sets the visual factory that can
        /// generate visuals for item objects provided by the IDataObjectsProvider.
        /// </summary>
        public IVisualFactory VisualFactory
        {
            get => GetValue(VisualFactoryProperty);
            set => SetValue(VisualFactoryProperty, value);
        }

        public IDataObjectsProvider DataObjectsProvider
        {
            get => GetValue(DataObjectsProviderProperty);
            set => SetValue(DataObjectsProviderProperty, value);
        }

        public bool IsVirtualizing
        {
            get => GetValue(IsVirtualizingProperty);
            set => SetValue(IsVirtualizingProperty, value);
        }

        /// <summary>
        /// Raised when a realization process completes.
        /// </summary>
        public event EventHandler RealizationCompleted;

        /// <summary>
        /// Gets the realized items in the VirtualContainer.
        /// </summary>
        public IEnumerable<Visual> RealizedItems => _visualMap.Values;

        /// <summary>
        /// Handles the applying of the template.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            _itemsCanvas = e.NameScope.Find<Canvas>(ItemsCanvasPartName);
        }

        /// <summary>
        /// A getter method for _itemsCanvas.
        /// </summary>
        public Canvas GetCanvas()
        {
            return _itemsCanvas;
        }

        /// <summary>
        /// Updates the items included by the virtual container.
        /// </summary>
        public void InvalidateReality()
        {
            // Aborting first ensures two enumerations never interleave over _visualMap and the
            // shared quantum fields.
            CancelRealization();
            RealizeCoreWithThrottling();
        }

        /// <summary>
        /// Cancels the realization process.
        /// </summary>
        public void CancelRealization()
        {
            if (_realizeOperation != null)
            {
                _realizeOperation.Abort();
                _realizeOperation = null;
            }
        }

        /// <summary>
        /// Updates the items included by the virtual container with throttling.
        /// </summary>
        private void RealizeCoreWithThrottling()
        {
            IEnumerator? enumerator = null;

            // Note: declared and instantiated separately because it is referenced in the lambda.
            Action? action = null;
            // Each dispatch advances the enumerator by one throttled batch, then queues itself
            // again at Input priority, so user input is handled between batches.
            action = () =>
            {
                var operation = _realizeOperation;
                enumerator = RealizeCore(enumerator);

                // A null _realizeOperation means the work was cancelled or RealizeCore finished,
                // so no further batch is queued. A different one belongs to a newer pass.
                if (enumerator != null && _realizeOperation != null && _realizeOperation == operation && action != null)
                {
                    _realizeOperation = Dispatcher.UIThread.InvokeAsync(action, DispatcherPriority.Input);
                }
                else if (_realizeOperation == operation)
                {
                    _realizeOperation = null;
                }
            };

            _realizeOperation = Dispatcher.UIThread.InvokeAsync(action, DispatcherPriority.Input);
        }

        /// <summary>
        /// Starts or continues a realization process.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        /// <returns>The next enumerator.</returns>
        private IEnumerator RealizeCore(IEnumerator enumerator)
        {
            IEnumerator realizeEnumerator = enumerator ?? RealizeOverride();
            
            if (realizeEnumerator.MoveNext())
            {
                return realizeEnumerator;
            }

            // Reached only when the enumeration is exhausted: realization and virtualization have
            // both finished.
            _realizeOperation = null;
            InvokeRealizationCompleted();
            return null;
        }

        /// <summary>
        /// Two phases: realize the wanted items in batches, then virtualize every mapped item not
        /// reached in this pass. Each yield returns control to the dispatcher.
        /// </summary>
        private IEnumerator RealizeOverride()
        {
            IEnumerator<object>? itemEnumerator = null;
            var realizedItems = new HashSet<object>();
            var dataObjectsProvider = DataObjectsProvider;

            itemEnumerator = (IsVirtualizing ? dataObjectsProvider.GetVisibleDataObjects()
                                             : dataObjectsProvider.GetAllDataObjects()).GetEnumerator();

            QuantizedWorkHandler realizeHandler = realizationQuantum => RealizeItems(itemEnumerator, realizedItems, realizationQuantum);

            // The worker returns true while a batch used its whole quantum, meaning more items may
            // remain. A partial batch ends the phase.
            while (SelfThrottlingWorker(ref _realizationQuantum, realizeHandler))
            {
                yield return true;
            }

            // Get previously realized items to virtualize (those that are not realized again).
            IList<object> itemsToVirtualize = new List<object>(_visualMap.Count);

            // Anything not realized in this pass is now out of view or no longer provided, so its
            // visual is handed back to the factory.
            foreach (var realizedItem in _visualMap.Keys)
            {
                if (!realizedItems.Contains(realizedItem))
                    itemsToVirtualize.Add(realizedItem);
            }

            itemEnumerator = itemsToVirtualize.GetEnumerator();

            // Now virtualize items.
            QuantizedWorkHandler virtualizingHandler = virtualizationQuantum => VirtualizeItems(itemEnumerator, virtualizationQuantum);

            while (SelfThrottlingWorker(ref _virtualizationQuantum, virtualizingHandler))
            {
                yield return true;
            }
        }

        private int RealizeItems(IEnumerator<object> itemsToRealize, HashSet<object> realizedItems, int maxItemsToRealize)
        {
            int numberOfItemsRealized = 0;

            while (numberOfItemsRealized < maxItemsToRealize && itemsToRealize.MoveNext())
            {
                object item = itemsToRealize.Current!;

                // Only items with a visual count towards the quantum, so a batch may run through
                // more enumerator items than the quantum.
                if (RealizeItem(item) != null)
                {
                    numberOfItemsRealized++;
                    realizedItems.Add(item);
                }
            }
            
            return numberOfItemsRealized;
        }

        /// <summary>
        /// Creates a visual for the specified item, or gets a visual from the VisualFactory's cache.
        /// Adds the visual to the Canvas's Children and returns the visual.
        /// </summary>
        /// <param name="item">The item to realize.</param>
        /// <returns>The realized visual.</returns>
        internal Visual RealizeItem(object item)
        {
            // An item already mapped is reused as it is, so a repeated realization adds no second
            // visual.
            if (!_visualMap.TryGetValue(item, out var visual))
            {
                visual = VisualFactory.Realize(item);

                var itemControl = (Control)visual!;

                // The factory may return a visual it cached that is still on the canvas, and
                // adding it twice would throw.
                if (_itemsCanvas?.Children.Contains(itemControl) == false)
                {
                    _itemsCanvas.Children.Add(itemControl);
                }

                _visualMap.Add(item, visual);
                _itemsAdded++;
            }

            return visual;
        }

        /// <summary>
        /// Virtualizes the next {maxItemsToVirtualize} visuals in the _itemsToVirtualize collection.
        /// Returns the number of items virtualized.
        /// </summary>
        /// <param name="itemsToVirtualize">The items to virtualize.</param>
        /// <param name="maxItemsToVirtualize">The max number of items to virtualize.</param>
        private int VirtualizeItems(IEnumerator<object> itemsToVirtualize, int maxItemsToVirtualize)
        {
            int numberOfItemsVirtualized = 0;

            // The count rises even if an item is no longer mapped, so removed items still use up
            // the batch.
            while (numberOfItemsVirtualized < maxItemsToVirtualize && itemsToVirtualize.MoveNext())
            {
                numberOfItemsVirtualized++;
                VirtualizeItem(itemsToVirtualize.Current);
            }

            return numberOfItemsVirtualized;
        }

        /// <summary>
        /// The visual stays on the canvas; VisualFactory.Virtualize decides what happens to it.
        /// Items missing from the map are skipped.
        /// </summary>
        private void VirtualizeItem(object? item)
        {
            if (_visualMap.TryGetValue(item!, out var visual))
            {
                _visualMap.Remove(item!);
                VisualFactory.Virtualize(visual);
                _itemsRemoved++;
            }
        }

        /// <summary>
        /// Runs one batch and adjusts the quantum towards IdealDurationMilliseconds. Example: 50
        /// items in 20 ms gives a new quantum of 50 * 10 / 20 = 25. The result never falls below
        /// MinimumQuantum.
        /// </summary>
        private bool SelfThrottlingWorker(ref int quantum, QuantizedWorkHandler handler)
        {
            bool ranToCompletion = true;
            int realizedQuantum = quantum;

            _throttlingWorkerWatch.Restart();
            int numberOfItemsHandled = handler(realizedQuantum);

            _throttlingWorkerWatch.Stop();
            var elapsedMilliseconds = _throttlingWorkerWatch.ElapsedMilliseconds;

            // Batches under 1 ms or with no items leave the quantum unchanged, which avoids
            // dividing by zero.
            if (numberOfItemsHandled > 0 && elapsedMilliseconds > 0)
            {
                long newQuantum = numberOfItemsHandled * IdealDurationMilliseconds / elapsedMilliseconds;
                quantum = (int)Math.Max(MinimumQuantum, Math.Min(newQuantum, int.MaxValue));
            }

            // The check uses the quantum this batch started with, not the adjusted one.
            if (numberOfItemsHandled < realizedQuantum)
            {
                ranToCompletion = false;
            }

            return ranToCompletion;
        }

        private void InvokeRealizationCompleted()
        {
            // Queued delegates run before RealizationCompleted, so listeners see their results.
            // The lock covers only the dequeue, and a delegate may add more entries, which are
            // also run.
            while (_realizationDelegates.Count > 0)
            {
                Action realizationDelegate;

                lock (_realizationDelegates)
                {
                    realizationDelegate = _realizationDelegates.Dequeue();
                }

                realizationDelegate();
            }

            // The event fires only when the visible set actually changed, and the counters are
            // reset for the next pass.
            if (_itemsAdded > 0 || _itemsRemoved > 0)
            {
                _itemsAdded = _itemsRemoved = 0;
                RealizationCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HandleDataObjectAdded(object addedDataObject, bool highDisplayPriority)
        {
            // High-priority items appear at once without waiting for a full pass. Other additions
            // trigger a full throttled pass.
            if (highDisplayPriority)
                RealizeItem(addedDataObject);
            else
                InvalidateReality();
        }

        private void HandleDataObjectRemoved(object removedDataObject)
        {
            // The factory's cache is checked first. Otherwise the visual is taken from the map and
            // the canvas, so a deleted object does not linger.
            var removedVisual = VisualFactory.RemoveCachedItem(removedDataObject);

            if (removedVisual is not null)
                _itemsCanvas?.Children.Remove((Control)removedVisual);
            else if (_visualMap.TryGetValue(removedDataObject, out var visual))
            {
                _itemsCanvas?.Children.Remove((Control)visual);
                _visualMap.Remove(removedDataObject);
            }
        }

        private static void HandleIsVirtualizingChanged(VirtualContainer virtualContainer, AvaloniaPropertyChangedEventArgs e)
        {
            virtualContainer.InvalidateReality();
        }

        private static void HandleDataObjectsProviderChanged(VirtualContainer virtualContainer, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.OldValue is IDataObjectsProvider oldProvider)
            {
                oldProvider.DataObjectAdded -= virtualContainer.HandleDataObjectAdded;
                oldProvider.DataObjectRemoved -= virtualContainer.HandleDataObjectRemoved;
            }

            if (e.NewValue is IDataObjectsProvider newProvider)
            {
                newProvider.DataObjectAdded += virtualContainer.HandleDataObjectAdded;
                newProvider.DataObjectRemoved += virtualContainer.HandleDataObjectRemoved;
            }
        }

        private delegate int QuantizedWorkHandler(int quantum);
    }
}
