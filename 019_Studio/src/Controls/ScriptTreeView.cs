/*
 * A tree view whose item containers are ScriptTreeViewItem instances created with the current view
 * variant. Four direct properties drive the visuals through OnPropertyChanged: the variant
 * switches pseudo-classes, hover tracking finds the deepest row under the pointer, the hovered row
 * is marked if its step is enabled, and the executing step id tints the matching row. The per-item
 * updates walk only realized containers, so rows without a container are skipped until the next
 * change. The TreeView theme is reused through StyleKeyOverride.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;

using BR.Logic;

using Studio.Settings;

namespace Studio.Controls;

/// <summary>
/// The attribute declares the two pseudo-classes that UpdateScriptViewVariant switches.
/// </summary>
[PseudoClasses(StringsPseudoClass, WorkflowPseudoClass)]
public sealed class ScriptTreeView : TreeView
{
	internal const string StringsPseudoClass = ":strings";
	internal const string WorkflowPseudoClass = ":workflow";

	private bool _isTrackingHover;
	private ScriptTreeViewItem? _hoveredItem;
	private ScriptViewVariant _scriptViewVariant = ScriptViewVariant.Workflow;
	private string? _currentExecutingStepId;

	/// <summary>
	/// One shared brush is used: gold at 45% opacity.
	/// </summary>
	private static readonly IBrush ExecutingStepBrush = new SolidColorBrush(Colors.Gold, 0.45);

	/// <summary>
	/// Determines script view variant applied to the item containers created by this tree view.
	/// </summary>
	public ScriptViewVariant ScriptViewVariant
	{
		get => _scriptViewVariant;
		// SetAndRaise raises a change only when the value differs, and that change is what reaches
		// OnPropertyChanged and the update methods.
		set => SetAndRaise(ScriptViewVariantProperty, ref _scriptViewVariant, value);
	}

	public bool IsTrackingHover
	{
		get => _isTrackingHover;
		set => SetAndRaise(IsTrackingHoverProperty, ref _isTrackingHover, value);
	}

	public ScriptTreeViewItem? HoveredItem
	{
		get => _hoveredItem;
		set => SetAndRaise(HoveredItemProperty, ref _hoveredItem, value);
	}

	/// <summary>
	/// The id of the step the run is at; its row is highlighted while it is realized.
	/// </summary>
	public string? CurrentExecutingStepId
	{
		get => _currentExecutingStepId;
		set => SetAndRaise(CurrentExecutingStepIdProperty, ref _currentExecutingStepId, value);
	}

	public static readonly DirectProperty<ScriptTreeView, string?> CurrentExecutingStepIdProperty
		= AvaloniaProperty.RegisterDirect<ScriptTreeView, string?>(
			nameof(CurrentExecutingStepId),
			o => o.CurrentExecutingStepId,
			(o, v) => o.CurrentExecutingStepId = v);

	public static readonly DirectProperty<ScriptTreeView, ScriptViewVariant> ScriptViewVariantProperty
		= AvaloniaProperty.RegisterDirect<ScriptTreeView, ScriptViewVariant>(
			nameof(ScriptViewVariant),
			o => o.ScriptViewVariant,
			(o, v) => o.ScriptViewVariant = v);

	public static readonly DirectProperty<ScriptTreeView, bool> IsTrackingHoverProperty
		= AvaloniaProperty.RegisterDirect<ScriptTreeView, bool>(
			nameof(IsTrackingHover),
			o => o.IsTrackingHover,
			(o, v) => o.IsTrackingHover = v);

	public static readonly DirectProperty<ScriptTreeView, ScriptTreeViewItem?> HoveredItemProperty
		= AvaloniaProperty.RegisterDirect<ScriptTreeView, ScriptTreeViewItem?>(
			nameof(HoveredItem),
			o => o.HoveredItem,
			(o, v) => o.HoveredItem = v);

	/// <summary>
	/// Without this override, styles keyed on TreeView would not match this subclass.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(TreeView);

	public ScriptTreeView()
	{
		// we need to manually initialize Pseudo classes since we are handling SetAndRaise-calls above
		UpdateScriptViewVariant(ScriptViewVariant);
		UpdateTrackingHover(IsTrackingHover);
	}

	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		// The variant is copied only when a container is created; OnPropertyChanged does not pass
		// it to existing containers.
		return new ScriptTreeViewItem() { ScriptViewVariant = ScriptViewVariant };
	}

	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		// An item that is already a ScriptTreeViewItem serves as its own container, so no new one
		// is made.
		return NeedsContainer<ScriptTreeViewItem>(item, out recycleKey);
	}

	protected override void OnPointerMoved(PointerEventArgs e)
	{
		if (IsTrackingHover)
		{
			// The hovered row is recomputed on every move while tracking; setting the same row
			// again raises nothing.
			UpdateTrackingHover(true);
		}

		base.OnPointerMoved(e);
	}

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == ScriptViewVariantProperty)
		{
			// NewValue arrives boxed, so Workflow is used if it is not the enum.
			UpdateScriptViewVariant(change.NewValue as ScriptViewVariant? ?? ScriptViewVariant.Workflow);
		}
		else if (change.Property == IsTrackingHoverProperty)
		{
			UpdateTrackingHover(change.NewValue as bool? ?? default);
		}
		else if (change.Property == CurrentExecutingStepIdProperty)
		{
			UpdateExecutingItem(change.NewValue as string);
		}
		else if (change.Property == HoveredItemProperty)
		{
			UpdateHoveredItem(change.NewValue as ScriptTreeViewItem ?? null);
		}
	}

	private void UpdateScriptViewVariant(ScriptViewVariant variant)
	{
		// always reset PseudoClasses to match current ScriptViewVariant
		PseudoClasses.Set(StringsPseudoClass, false);
		PseudoClasses.Set(WorkflowPseudoClass, false);
		PseudoClasses.Set(variant == ScriptViewVariant.Workflow ? WorkflowPseudoClass : StringsPseudoClass, true);
	}

	private void UpdateTrackingHover(bool isTrackingHover)
	{
		if (!isTrackingHover)
		{
			DeHoverAll();
		}
		else
		{
			// Ancestors of the row under the pointer report IsPointerOver as well. The first
			// depth-first item with no child under the pointer is therefore the deepest one: a
			// group is skipped when one of its children is hovered. If no row is found, null
			// results, and UpdateHoveredItem then keeps the previous highlight.
			HoveredItem = EnumerateItemsRecursively()
				.FirstOrDefault(tvi =>
				{
					if (!tvi.IsPointerOver)
					{
						return false;
					}

					var children = tvi.GetLogicalChildren();

					return !children.Any(x => x is TreeViewItem) || children.OfType<TreeViewItem>().All(x => !x.IsPointerOver);
				});
		}
	}

	private void UpdateHoveredItem(ScriptTreeViewItem? tvi)
	{
		if (tvi is not null)
		{
			// Only enabled ExecutableStep rows take the highlight; any other row leaves the
			// current one in place.
			if (tvi.DataContext is ExecutableStep step && step.EnableStatus)
			{
				DeHoverAll();
				tvi.IsHovered = true;
			}
		}
		else
		{
			// ignore DeHoverAll since we don't want to DeHover currently hovered item if it is invalid for highlighting
		}
	}

	/// <summary>
	/// Gives the running step's row a see-through gold background, which reads on light and dark
	/// themes, and takes it from the others; rows realized later show it from the next step on.
	/// </summary>
	private void UpdateExecutingItem(string? stepId)
	{
		foreach (var item in EnumerateItemsRecursively())
		{
			// A null id matches nothing, so every row is cleared.
			if (stepId is not null && item.DataContext is AbstractStep step && step.Id == stepId)
			{
				item.Background = ExecutingStepBrush;
			}
			else
			{
				// ClearValue drops the local value so the styled background applies again, rather
				// than setting a fixed one.
				item.ClearValue(BackgroundProperty);
			}
		}
	}

	private void DeHoverAll()
	{
		foreach (var item in EnumerateItemsRecursively())
		{
			item.IsHovered = false;
		}
	}

	private IEnumerable<ScriptTreeViewItem> EnumerateItemsRecursively()
		=> EnumerateItemsRecursively<ScriptTreeViewItem>(this);

	private static IEnumerable<T> EnumerateItemsRecursively<T>(ItemsControl parentItem) where T : ItemsControl
	{
		// ContainerFromIndex gives null for rows that are not realized, and those rows are skipped
		// with their whole subtree. Each parent is yielded before its children.
		for (var i = 0; i < parentItem.Items.Count; i++)
		{
			var container = parentItem.ContainerFromIndex(i);

			if (container is T childItem)
			{
				yield return childItem;

				foreach (var item in EnumerateItemsRecursively<T>(childItem))
				{
					yield return item;
				}
			}
		}
	}
}
