/*
 * Hosts an editable comment inside a flowchart node: the template's comment text box and the view
 * model's Comment are bound both ways while the node is active. The text box receives pointer
 * input only after a double click, and loses it again when focus leaves. The Loaded and Unloaded
 * handlers attach and detach the text box's focus handler so the control can be unloaded and
 * loaded again without stacking duplicate subscriptions.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes;

namespace Studio.Controls
{
    [TemplatePart(CommentTextBoxPartName, typeof(TextBox))]
    public sealed class CommentNode : SingleNode
    {
        #region Constructors

        public CommentNode()
        {
            // HandleUnloaded removes itself and the text box's handler; HandleLoaded adds both again.
            Unloaded += HandleUnloaded;
            Loaded += HandleLoaded;
        }

        #endregion


        #region Methods

        private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
        {
            base.FindTemplateParts(e);

            // The part is optional; when the template omits it, binding, double-click editing and
            // focus handling all quietly do nothing.
            _commentTextBox = e.NameScope.Find<TextBox>(CommentTextBoxPartName);
            if (_commentTextBox is not null)
            {
                _commentTextBox.LostFocus += HandleCommentTextBoxLostFocus;
            }
        }

        private protected override void OnActivate(CompositeDisposable d)
        {
            base.OnActivate(d);

            if (_commentTextBox is not null && ViewModel is CommentNodeViewModel commentNodeViewModel)
            {
                // Two one-way bindings make a two-way link; both are disposed through d when the
                // node deactivates. Updates are marshalled to the UI thread before they touch
                // either side.
                commentNodeViewModel
                    .WhenAnyValue(x => x.Comment)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(_commentTextBox, x => x.Text)
                    .DisposeWith(d);

                _commentTextBox
                    .WhenAnyValue(x => x.Text)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(commentNodeViewModel, x => x.Comment)
                    .DisposeWith(d);
            }
        }

        private protected override void DoubleLeftMouseDown()
        {
            if (_commentTextBox is not null)
            {
                // Hit testing is turned on just for the edit; HandleCommentTextBoxLostFocus turns
                // it off again once focus leaves.
                _commentTextBox.IsHitTestVisible = true;
                _commentTextBox.Focus();
            }
        }

        private void HandleCommentTextBoxLostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            textBox.IsHitTestVisible = false;
        }

        private void HandleLoaded(object? sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription, even when Loaded fires
            // repeatedly or FindTemplateParts already attached the handler.
            Unloaded -= HandleUnloaded;
            Unloaded += HandleUnloaded;

            if (_commentTextBox is not null)
            {
                _commentTextBox.LostFocus -= HandleCommentTextBoxLostFocus;
                _commentTextBox.LostFocus += HandleCommentTextBoxLostFocus;
            }
        }

        private void HandleUnloaded(object? sender, RoutedEventArgs e)
        {
            Unloaded -= HandleUnloaded;

            if (_commentTextBox is not null)
            {
                _commentTextBox.LostFocus -= HandleCommentTextBoxLostFocus;
            }
        }

        #endregion


        #region Fields

        private const string CommentTextBoxPartName = "PART_CommentTextBox";
        /// <summary>
        /// Null until the template is applied, or when the template has no part with this name.
        /// </summary>
        private TextBox? _commentTextBox;
        #endregion
    }
}
