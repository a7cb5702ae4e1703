/*
 * Decides when a comment step shows its collapse toggle and handles how the comment is edited and
 * collapsed. Once the view is activated, it combines the comment display settings, the text box's
 * focus and its rendered line count to set the toggle's visibility. The view model's IsCollapsed
 * flag is shared by four handlers: one on load, two that run around editing, and one on tapping
 * the toggle. Editing starts on a double-tap of the overlay and ends when the text box loses
 * focus, which the Escape key can cause.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using BR.Logic;
using ReactiveUI;
using Splat;
using Studio.Settings;
using Evvivio.Common.Extensions;

namespace Studio.Views.ProjectScreen;

public partial class StringCommentStepView : ReactiveUserControl<CommentStep>
{
    /// <summary>
    /// Holds IsCollapsed as it was when editing began, so the state can be put back after the view
    /// expands the comment for editing.
    /// </summary>
    private bool _stateBeforeEditing;

    public StringCommentStepView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            var settings = Locator.Current.GetRequiredService<IApplicationSettings>();

            // Publish().RefCount() shares one handler on SettingsUpdated between the mode and
            // height streams, and removes it when both stop listening.
            var sharedSettingsObservable = Observable.FromEventPattern(
                    handler => settings.SettingsUpdated += handler,
                    handler => settings.SettingsUpdated -= handler
                )
                .Publish()
                .RefCount();

            // Replay(1) keeps the latest mode, so the second of the two branches below gets the
            // current value as soon as it subscribes.
            var displayModeObservable = sharedSettingsObservable
            .Select(_ => settings.CommentsDisplayMode)
            .StartWith(settings.CommentsDisplayMode)
            .DistinctUntilChanged()
            .Replay(1)
            .RefCount();

            var commentHeightObservable = sharedSettingsObservable
                .Select(_ => settings.CommentsHeigth)
                .StartWith(settings.CommentsHeigth)
                .DistinctUntilChanged();

            var isEditingObservable = this.commentTextBox.WhenAnyValue(x => x.IsKeyboardFocusWithin);

            // Text edits and layout passes both change the wrapped line count, so both trigger a
            // recount. The throttle waits until 50 ms pass without events, then counts once on the
            // UI thread. The count is also written into the text box's Tag.
            var lineCountObservable = Observable.Merge(
                Observable
                    .FromEventPattern<TextChangedEventArgs>(
                        handler => this.commentTextBox.TextChanged += handler,
                        handler => this.commentTextBox.TextChanged -= handler
                    )
                    .Select(_ => Unit.Default),
                Observable
                    .FromEventPattern(
                        handler => this.commentTextBox.LayoutUpdated += handler,
                        handler => this.commentTextBox.LayoutUpdated -= handler
                    )
                    .Select(_ => Unit.Default)
            )
            .Throttle(TimeSpan.FromMilliseconds(50), RxApp.MainThreadScheduler)
            .Select(_ => CountLines(this.commentTextBox))
            .DistinctUntilChanged()
            .Do(lines => this.commentTextBox.Tag = lines);

            // Emits nothing until every source has emitted once. For example, with a height of 3,
            // a 5-line comment that is not being edited gives true.
            var shouldShowCollapseToggle = Observable.CombineLatest(
                isEditingObservable,
                lineCountObservable,
                commentHeightObservable,
                (isEditing, lineCount, commentHeight) => !isEditing && lineCount > commentHeight
            );

            var displayModeDependentVisibility = displayModeObservable
                .Where(displayMode => displayMode == CommentsDisplayMode.Toggle)
                .Select(_ => shouldShowCollapseToggle);

            var alwaysVisibleOrHidden = displayModeObservable
                .Where(displayMode => displayMode != CommentsDisplayMode.Toggle)
                .Select(_ => Observable.Return(false));

            // Each mode change yields a new inner stream, and Switch drops the old one. Leaving
            // Toggle mode therefore stops following line counts and hides the toggle.
            Observable
                .Merge(displayModeDependentVisibility, alwaysVisibleOrHidden)
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(collapseTextBlock, x => x.IsVisible)
                .DisposeWith(d);

            // When the text box loads, Toggle mode starts the comment collapsed and the other
            // modes start it expanded.
            this.commentTextBox.GetObservable(LoadedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble).Subscribe(args =>
            {
                if (settings.CommentsDisplayMode == CommentsDisplayMode.Toggle)
                {
                    ViewModel!.IsCollapsed = true;
                }
                else
                {
                    ViewModel!.IsCollapsed = false;
                }
            })
            .DisposeWith(d);

            // Lifts the text box above the overlay, saves the collapse state, expands the comment,
            // and focuses the box for editing.
            this.commentOverlayBorder.GetObservable(InputElement.DoubleTappedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble).Subscribe(args =>
            {
                commentTextBox.ZIndex = 2;
                commentOverlayBorder.ZIndex = 1;
                _stateBeforeEditing = ViewModel!.IsCollapsed;
                ViewModel!.IsCollapsed = false;
                commentTextBox.Focus();
                args.Handled = true;
            })
            .DisposeWith(d);

            // Puts the overlay back on top and restores the collapse state saved when editing
            // began.
            this.commentTextBox.GetObservable(InputElement.LostFocusEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble).Subscribe(args =>
            {
                commentTextBox.ZIndex = 1;
                commentOverlayBorder.ZIndex = 2;
                ViewModel!.IsCollapsed = _stateBeforeEditing;
                args.Handled = true;
            })
            .DisposeWith(d);

            // A tap on the toggle flips the collapse state.
            this.collapseTextBlock.GetObservable(InputElement.TappedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble).Subscribe(args =>
            {
                ViewModel!.IsCollapsed = !ViewModel.IsCollapsed;
                args.Handled = true;
            })
            .DisposeWith(d);

        });
    }

    private void CommentTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Escape moves focus to the top level, which raises LostFocus on the text box and ends
        // editing; the key is marked handled only if a top level exists.
        if (e.Key == Avalonia.Input.Key.Escape)
        {
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel != null)
            {
                topLevel.Focus(NavigationMethod.Tab);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Reads the rendered lines, wrapped ones included, from the TextPresenter's layout; it returns
    /// 1 until the template has created a presenter.
    /// </summary>
    private int CountLines(TextBox textBox)
    {
        var presenter = textBox.FindDescendantOfType<TextPresenter>();
        if (presenter == null)
        {
            return 1;
        }

        return presenter.TextLayout.TextLines.Count;
    }
}
