/*
 * Provides a flowchart node control that is resized by four corner thumbs found in its template;
 * the top and left thumbs also move the node through the reposition behavior. Activation
 * subscribes the drag and size handlers and deactivation removes them. Drag start fixes the right
 * and bottom edges and the allowed offset range, and each drag delta clamps position and size
 * against them. While a resize is in progress, size changes are written back to the view model as
 * bounds, and view model syncs copy size limits and size the other way.
 */
namespace Studio.Controls;

using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

using Studio.Extensions;

using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;

[TemplatePart(TopLeftResizeThumbPartName, typeof(Thumb))]
[TemplatePart(TopRightResizeThumbPartName, typeof(Thumb))]
[TemplatePart(BottomLeftResizeThumbPartName, typeof(Thumb))]
[TemplatePart(BottomRightResizeThumbPartName, typeof(Thumb))]
public class SingleNode : Node<SingleNodeViewModel>
{
	/// <summary>
	/// Template names the thumbs are looked up by; a template lacking any of them leaves that field
	/// null.
	/// </summary>
	private const string TopLeftResizeThumbPartName = "PART_TopLeftResizeThumb";
	private const string TopRightResizeThumbPartName = "PART_TopRightResizeThumb";
	private const string BottomLeftResizeThumbPartName = "PART_BottomLeftResizeThumb";
	private const string BottomRightResizeThumbPartName = "PART_BottomRightResizeThumb";

	private Thumb? _topLeftResizeThumb;
	private Thumb? _topRightResizeThumb;
	private Thumb? _bottomLeftResizeThumb;
	private Thumb? _bottomRightResizeThumb;

	/// <summary>
	/// Right and bottom edges captured at drag start, so top and left drags keep the opposite edge
	/// still.
	/// </summary>
	private double _right;
	private double _bottom;
	/// <summary>
	/// Allowed range for the X and Y offset during one drag, from the size limits at drag start.
	/// </summary>
	private double _dragMinX;
	private double _dragMaxX;
	private double _dragMinY;
	private double _dragMaxY;

	public SingleNode()
	{
		DragDrop.SetAllowDrop(this, false);
		AddHandler(PointerPressedEvent, HandlePreviewMouseDown, handledEventsToo: false);
	}

	private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
	{
		base.FindTemplateParts(e);
		_topLeftResizeThumb = e.NameScope.Find<Thumb>(TopLeftResizeThumbPartName);
		_topRightResizeThumb = e.NameScope.Find<Thumb>(TopRightResizeThumbPartName);
		_bottomLeftResizeThumb = e.NameScope.Find<Thumb>(BottomLeftResizeThumbPartName);
		_bottomRightResizeThumb = e.NameScope.Find<Thumb>(BottomRightResizeThumbPartName);
	}

	private protected override void OnActivate(CompositeDisposable d)
	{
		base.OnActivate(d);
		SizeChanged += HandelSizeChanged;
		SetResizeThumbsBindings();
		UpdateDescriptionPresenterContentTemplate();
	}

	private protected override void OnDeactivate()
	{
		base.OnDeactivate();
		SizeChanged -= HandelSizeChanged;
		RemoveResizeThumbsBindings();
	}

	private protected override void ViewModelPropertyChanged(SingleNodeViewModel viewModel, PropertyChangedEventArgs e)
	{
		base.ViewModelPropertyChanged(viewModel, e);
	}

	/// <summary>
	/// Only a size change copies width and height; any other bounds change is left to the base.
	/// </summary>
	private protected override void UpdateBounds(SingleNodeViewModel viewModel, BoundsChangedEventArgs e)
	{
		//always call base update first
		base.UpdateBounds(viewModel, e);

		if (e.IsSizeChanged)
		{
			Width = viewModel.Width;
			Height = viewModel.Height;
		}
	}

	private protected override void SyncPropertiesWithViewModel(SingleNodeViewModel viewModel)
	{
		//always call base update first
		base.SyncPropertiesWithViewModel(viewModel);
		MinWidth = viewModel.MinWidth;
		MaxWidth = viewModel.MaxWidth;
		MinHeight = viewModel.MinHeight;
		MaxHeight = viewModel.MaxHeight;

		// A width of zero or less is ignored. Rounding to two decimals avoids re-setting the width
		// for tiny float differences, e.g. 120.004 and 120.001 both give 120.00.
		if (viewModel.Width > 0)
		{
			if (Math.Round(viewModel.Width, 2) != Math.Round(Bounds.Width, 2))
			{
				Width = viewModel.Width;
			}
		}

		if (viewModel.Height > 0)
		{
			if (Math.Round(viewModel.Height, 2) != Math.Round(Bounds.Height, 2))
			{
				Height = viewModel.Height;
			}
		}

		UpdateDescriptionPresenterContentTemplate();
	}

	/// <summary>
	/// Does nothing until both the presenter and the flowchart are available. An unresolved step
	/// gets its own header template.
	/// </summary>
	private void UpdateDescriptionPresenterContentTemplate()
	{
		if (_descriptionPresenter is not null && _flowchart is not null)
		{
			if (ViewModel?.Step is BR.Logic.UnresolvedStep)
			{
				_descriptionPresenter.ContentTemplate = _flowchart.UnresolvedStepHeaderTemplate;
			}
			else
			{
				_descriptionPresenter.ContentTemplate = _flowchart.SingleNodeHeaderTemplate;
			}
		}
	}

	/// <summary>
	/// Writes bounds only while resizing, so size changes from other causes do not become view
	/// model bounds.
	/// </summary>
	private void HandelSizeChanged(object? sender, SizeChangedEventArgs e)
	{
		if (ViewModel is null)
		{
			return;
		}

		if (IsResizing)
		{
			ViewModel.SetBounds((float)RepositionBehavior.XOffset, (float)RepositionBehavior.YOffset, (float)Bounds.Width, (float)Bounds.Height);
		}
	}

	private void SetResizeThumbsBindings()
	{
		// Handlers are attached only when all four thumbs exist, and removal checks the same
		// condition, so subscriptions stay paired.
		if (_topLeftResizeThumb is not null &&
		    _topRightResizeThumb is not null &&
		    _bottomLeftResizeThumb is not null &&
		    _bottomRightResizeThumb is not null)
		{
			_topLeftResizeThumb.DragStarted += HandleDragStarted;
			_topRightResizeThumb.DragStarted += HandleDragStarted;
			_bottomLeftResizeThumb.DragStarted += HandleDragStarted;
			_bottomRightResizeThumb.DragStarted += HandleDragStarted;

			_topLeftResizeThumb.DragDelta += HandleTopLeftDragDelta;
			_topRightResizeThumb.DragDelta += HandleTopRightDragDelta;
			_bottomLeftResizeThumb.DragDelta += HandleBottomLeftDragDelta;
			_bottomRightResizeThumb.DragDelta += HandleBottomRightDragDelta;

			_topLeftResizeThumb.DragCompleted += HandleDragCompleted;
			_topRightResizeThumb.DragCompleted += HandleDragCompleted;
			_bottomLeftResizeThumb.DragCompleted += HandleDragCompleted;
			_bottomRightResizeThumb.DragCompleted += HandleDragCompleted;
		}
	}

	private void RemoveResizeThumbsBindings()
	{
		if (_topLeftResizeThumb is not null &&
		    _topRightResizeThumb is not null &&
		    _bottomLeftResizeThumb is not null &&
		    _bottomRightResizeThumb is not null)
		{
			_topLeftResizeThumb.DragStarted -= HandleDragStarted;
			_topRightResizeThumb.DragStarted -= HandleDragStarted;
			_bottomLeftResizeThumb.DragStarted -= HandleDragStarted;
			_bottomRightResizeThumb.DragStarted -= HandleDragStarted;

			_topLeftResizeThumb.DragDelta -= HandleTopLeftDragDelta;
			_topRightResizeThumb.DragDelta -= HandleTopRightDragDelta;
			_bottomLeftResizeThumb.DragDelta -= HandleBottomLeftDragDelta;
			_bottomRightResizeThumb.DragDelta -= HandleBottomRightDragDelta;

			_topLeftResizeThumb.DragCompleted -= HandleDragCompleted;
			_topRightResizeThumb.DragCompleted -= HandleDragCompleted;
			_bottomLeftResizeThumb.DragCompleted -= HandleDragCompleted;
			_bottomRightResizeThumb.DragCompleted -= HandleDragCompleted;
		}
	}

	/// <summary>
	/// Example: XOffset 100, Width 200, MinWidth 50, MaxWidth 500 give _right 300 and _dragMaxX
	/// 250. 100 + 200 - 500 = -200, which is raised to MinXOffset. The left edge can therefore move
	/// only within that range.
	/// </summary>
	private void HandleDragStarted(object? sender, VectorEventArgs e)
	{
		if (ViewModel is null)
		{
			return;
		}

		IsResizing = true;
		ViewModel.IsResizing = true;

		_right = RepositionBehavior.XOffset + Bounds.Width;
		_bottom = RepositionBehavior.YOffset + Bounds.Height;
		_dragMinX = RepositionBehavior.XOffset + Bounds.Width - MaxWidth;
		_dragMinX = Math.Max(RepositionBehavior.MinXOffset, _dragMinX);
		_dragMinY = RepositionBehavior.YOffset + Bounds.Height - MaxHeight;
		_dragMinY = Math.Max(RepositionBehavior.MinYOffset, _dragMinY);
		_dragMaxX = RepositionBehavior.XOffset + Bounds.Width - MinWidth;
		_dragMaxY = RepositionBehavior.YOffset + Bounds.Height - MinHeight;
	}

	private void HandleTopLeftDragDelta(object? sender, VectorEventArgs e)
	{
		// Clamping the offset first, then taking width as right minus offset, keeps the right edge
		// fixed. Example: with x 100, _right 300 and a delta of -20, x becomes 80 and width 220.
		var x = Math.Clamp(RepositionBehavior.XOffset + e.Vector.X, _dragMinX, _dragMaxX);
		var y = Math.Clamp(RepositionBehavior.YOffset + e.Vector.Y, _dragMinY, _dragMaxY);
		var width = Math.Clamp(_right - x, MinWidth, MaxWidth);
		var height = Math.Clamp(_bottom - y, MinHeight, MaxHeight);

		RepositionBehavior.SetPosition(x, y);
		Width = width;
		Height = height;
		// Forces a layout pass now, so Bounds reflects the new size before the next delta.
		UpdateLayout();
	}

	private void HandleTopRightDragDelta(object? sender, VectorEventArgs e)
	{
		// Only the top edge moves, so only Y is repositioned; the width grows from the current
		// bounds by the X delta.
		var y = Math.Clamp(RepositionBehavior.YOffset + e.Vector.Y, _dragMinY, _dragMaxY);
		var width = Math.Clamp(Bounds.Width + e.Vector.X, MinWidth, MaxWidth);
		var height = Math.Clamp(_bottom - y, MinHeight, MaxHeight);

		RepositionBehavior.SetPosition(yValue: y);
		Width = width;
		Height = height;
		UpdateLayout();
	}

	private void HandleBottomLeftDragDelta(object? sender, VectorEventArgs e)
	{
		// Only the left edge moves, so only X is repositioned; the height grows from the current
		// bounds by the Y delta.
		var x = Math.Clamp(RepositionBehavior.XOffset + e.Vector.X, _dragMinX, _dragMaxX);
		var width = Math.Clamp(_right - x, MinWidth, MaxWidth);
		var height = Math.Clamp(Bounds.Height + e.Vector.Y, MinHeight, MaxHeight);

		RepositionBehavior.SetPosition(xValue: x);
		Width = width;
		Height = height;
		UpdateLayout();
	}

	private void HandleBottomRightDragDelta(object? sender, VectorEventArgs e)
	{
		// The top-left corner stays put, so only the size changes and no position is set.
		Width = Math.Clamp(Bounds.Width + e.Vector.X, MinWidth, MaxWidth);
		Height = Math.Clamp(Bounds.Height + e.Vector.Y, MinHeight, MaxHeight);
	}

	private void HandleDragCompleted(object? sender, VectorEventArgs e)
	{
		if (ViewModel is null)
		{
			return;
		}

		// Clearing the flag stops later size changes from being written to the view model.
		IsResizing = false;
		ViewModel.IsResizing = false;
	}
}

/// <summary>
/// A node that replaces activation entirely without calling the base. Its thumbs get no drag
/// handlers, and activation does not update the description template.
/// </summary>
public sealed class StartNode : SingleNode
{
	private protected override void OnActivate(CompositeDisposable d)
	{
		SizeChanged += HandleSizeChanged;
	}
	
	private protected override void OnDeactivate()
	{
		SizeChanged -= HandleSizeChanged;
	}
	
	private protected override void SyncPropertiesWithViewModel(SingleNodeViewModel viewModel)
	{
		base.SyncPropertiesWithViewModel(viewModel);
		// A NaN width lets layout size the width to the content. HandleSizeChanged then pushes the
		// measured width to the view model while keeping the view model's height.
		Width = Double.NaN;
	}
	
	private void HandleSizeChanged(object? sender, SizeChangedEventArgs e)
	{
		ViewModel?.SetSize((float)Bounds.Width, ViewModel.Height);
	}
}
