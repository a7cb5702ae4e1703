/*
 * Displays a container step in the flowchart as a drop target whose look follows its
 * ContainerNodeViewModel. FindTemplateParts caches the template parts. SyncPropertiesWithViewModel
 * pushes size, expansion, drag state and activity type onto them in one pass, and
 * ViewModelPropertyChanged then keeps each one current as it changes. The expand toggle and the
 * view model's IsExpanded mirror each other, but clicks reach the view model only between
 * OnActivate and OnDeactivate. The header template depends on whether the step is an
 * UnresolvedStep.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using BR.Core.Base;
using BR.Logic;
using System.Reactive.Disposables;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace Studio.Controls
{
    /// <summary>
    /// Part names and pseudo-class names here must match the constants below and the selectors in
    /// the control theme.
    /// </summary>
    [TemplatePart(RootBorderPartName, typeof(Border))]
    [TemplatePart(HeaderBorderPartName, typeof(Border))]
    [TemplatePart(ExpandBtnPartName, typeof(ToggleButton))]
    [TemplatePart(ContentHeaderBorderPartName, typeof(Border))]
    [PseudoClasses(PcExpanded)]
    [PseudoClasses(PcDragOverValid)]
    [PseudoClasses(PcHasChilds)]
    [PseudoClasses(PcActivityTypeLoop)]
    [PseudoClasses(PcActivityTypeCondition)]
    [PseudoClasses(PcActivityTypeIfTrue)]
    [PseudoClasses(PcActivityTypeElseIf)]
    [PseudoClasses(PcActivityTypeIfFalse)]
    [PseudoClasses(PcActivityTypeSwitch)]
    [PseudoClasses(PcActivityTypeCase)]
    [PseudoClasses(PcActivityTypeDefaultCase)]
    public class ContainerNode : Node<ContainerNodeViewModel>
    {
        #region Constructors

        public ContainerNode()
        {
            // Without this the node receives no drag-and-drop events; drag-over state itself comes
            // from the view model.
            Avalonia.Input.DragDrop.SetAllowDrop(this, true);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Backed by EmptyContainerTextProperty so templates and styles can bind to it; nothing in
        /// this class reads it.
        /// </summary>
        public string EmptyContainerText
        {
            get => GetValue(EmptyContainerTextProperty);
            set => SetValue(EmptyContainerTextProperty, value);
        }

        #endregion


        #region Methods

        private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
        {
            base.FindTemplateParts(e);

            _rootBorder = e.NameScope.Find<Border>(RootBorderPartName);
            _headerBorder = e.NameScope.Find<Border>(HeaderBorderPartName);
            _expandButton = e.NameScope.Find<ToggleButton>(ExpandBtnPartName);
            _contentHeaderBorder = e.NameScope.Find<Border>(ContentHeaderBorderPartName);

            if (_expandButton is not null)
            {
                // Starts expanded; the first view-model sync or IsExpanded change overwrites this.
                _expandButton.IsChecked = true;
            }

            // Presses on the content header go to the inherited HandlePreviewMouseDown.
            _contentHeaderBorder?.AddHandler(InputElement.PointerPressedEvent, HandlePreviewMouseDown);
        }

        private protected override void OnActivate(CompositeDisposable d)
        {
            base.OnActivate(d);
            if (_expandButton is not null)
            {
                // These handlers must be removed in OnDeactivate, or a reactivated node would set
                // IsExpanded twice per toggle.
                _expandButton.Checked += HandleExpandButtonChecked;
                _expandButton.Unchecked += HandleExpandButtonUnchecked;
            }

            // Runs on every activation because the Step behind the view model may have changed
            // since the last one.
            UpdateDescriptionPresenterContentTemplate();
        }

        private protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (_expandButton is not null)
            {
                _expandButton.Checked -= HandleExpandButtonChecked;
                _expandButton.Unchecked -= HandleExpandButtonUnchecked;
            }
        }

        private protected override void ViewModelPropertyChanged(ContainerNodeViewModel viewModel,
            PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(viewModel, e);

            // Setting IsChecked fires Checked or Unchecked; while active, those handlers write the
            // same value back to IsExpanded, so no loop of differing values arises.
            if (e.PropertyName is nameof(viewModel.IsExpanded) && _expandButton is not null)
            {
                _expandButton.IsChecked = viewModel.IsExpanded;
                PseudoClasses.Set(PcExpanded, viewModel.IsExpanded);
            }

            if (e.PropertyName is nameof(viewModel.IsDragOver))
            {
                IsDragOver = viewModel.IsDragOver;
            }

            if (e.PropertyName is nameof(viewModel.HasChilds))
            {
                PseudoClasses.Set(PcHasChilds, viewModel.HasChilds);
            }

            if (e.PropertyName is nameof(viewModel.IsDragOverValid))
            {
                PseudoClasses.Set(PcDragOverValid, viewModel.IsDragOverValid);
            }
        }

        private protected override void UpdateBounds(ContainerNodeViewModel viewModel, BoundsChangedEventArgs e)
        {
            base.UpdateBounds(viewModel, e);

            // Moves without a resize need nothing here; only a size change is copied onto the root
            // border.
            if (!e.IsSizeChanged || _rootBorder is null)
            {
                return;
            }

            _rootBorder.Width = viewModel.Width;
            _rootBorder.Height = viewModel.Height;
        }

        private protected override void SyncPropertiesWithViewModel(ContainerNodeViewModel viewModel)
        {
            base.SyncPropertiesWithViewModel(viewModel);

            // Once _isTemplateApplied is true, the parts below are dereferenced with !, so the
            // template must supply every one of them.
            if (!_isTemplateApplied)
            {
                return;
            }

            _contentHeaderBorder!.Height = viewModel.HeaderHeight;
            _rootBorder!.Width = viewModel.Width;
            _rootBorder.Height = viewModel.Height;
            _expandButton!.IsChecked = viewModel.IsExpanded;
            PseudoClasses.Set(PcExpanded, viewModel.IsExpanded);
            IsDragOver = viewModel.IsDragOver;
            PseudoClasses.Set(PcHasChilds, viewModel.HasChilds);
            PseudoClasses.Set(PcDragOverValid, viewModel.IsDragOverValid);
            // Activity-type classes are refreshed only during a full sync, not on single property
            // changes.
            UpdateStylePseudoClasses();
            UpdateDescriptionPresenterContentTemplate();
        }

        private void UpdateDescriptionPresenterContentTemplate()
        {
            if (_descriptionPresenter is not null && _flowchart is not null)
            {
                // A null ViewModel or any step other than UnresolvedStep gets the normal container
                // header.
                _descriptionPresenter.ContentTemplate = ViewModel?.Step is UnresolvedStep
                    ? _flowchart.UnresolvedStepHeaderTemplate
                    : _flowchart.ContainerNodeHeaderTemplate;
            }
        }

        private void HandleExpandButtonChecked(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            ViewModel.IsExpanded = true;
        }

        private void HandleExpandButtonUnchecked(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            ViewModel.IsExpanded = false;
        }

        private void UpdateStylePseudoClasses()
        {
            // Each class is set or cleared on every call, so at most one activity-type class stays
            // on. For example, an ExecutableStep whose ActivityType is Case with IsLoop false
            // leaves only :activity-type-case. A null step clears all of them, and a step that is
            // not an ExecutableStep can only gain :activity-type-loop.
            AbstractStep? step = ViewModel?.Step;
            ExecutableStep? executableStep = step as ExecutableStep;
            PseudoClasses.Set(PcActivityTypeLoop, step is not null && step.IsLoop);
            PseudoClasses.Set(PcActivityTypeCondition, executableStep?.ActivityType == typeof(If));
            PseudoClasses.Set(PcActivityTypeIfTrue, executableStep?.ActivityType == typeof(IfTrue));
            PseudoClasses.Set(PcActivityTypeElseIf, executableStep?.ActivityType == typeof(ElseIf));
            PseudoClasses.Set(PcActivityTypeIfFalse, executableStep?.ActivityType == typeof(IfFalse));
            PseudoClasses.Set(PcActivityTypeSwitch, executableStep?.ActivityType == typeof(Switch));
            PseudoClasses.Set(PcActivityTypeCase, executableStep?.ActivityType == typeof(Case));
            PseudoClasses.Set(PcActivityTypeDefaultCase, executableStep?.ActivityType == typeof(DefaultCase));
        }

        #endregion


        #region Fields

        public static readonly StyledProperty<string?> EmptyContainerTextProperty =
            AvaloniaProperty.Register<ContainerNode, string?>(nameof(EmptyContainerText));

        private const string RootBorderPartName = "PART_RootBorder";
        private const string HeaderBorderPartName = "PART_HeaderBorder";
        private const string ExpandBtnPartName = "PART_ExpandButton";
        private const string ContentHeaderBorderPartName = "PART_ContentHeaderBorder";
        /// <summary>
        /// Style selectors match these exact strings; renaming one needs the same change in the
        /// theme.
        /// </summary>
        private const string PcExpanded = ":expanded";
        private const string PcDragOverValid = ":drag-over-valid";
        private const string PcHasChilds = ":has-childs";
        private const string PcActivityTypeLoop = ":activity-type-loop";
        private const string PcActivityTypeCondition = ":activity-type-condition";
        private const string PcActivityTypeIfTrue = ":activity-type-if-true";
        private const string PcActivityTypeElseIf = ":activity-type-else-if";
        private const string PcActivityTypeIfFalse = ":activity-type-if-false";
        private const string PcActivityTypeSwitch = ":activity-type-switch";
        private const string PcActivityTypeCase = ":activity-type-case";
        private const string PcActivityTypeDefaultCase = ":activity-type-default-case";
        private Border? _rootBorder;
        private Border? _headerBorder;
        private ToggleButton? _expandButton;
        private Border? _contentHeaderBorder;


        #endregion
    }
}
