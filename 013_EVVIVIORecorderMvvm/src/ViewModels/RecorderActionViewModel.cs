/*
 * Wraps one RecorderAction for the recorder list and keeps its XPath text in step with the
 * action's XPathSettings. CheckXPathCommand highlights the XPath with the picker of the action's
 * mode. EditXPathCommand opens a PickerViewModel on the settings through the view's interaction
 * and writes them back when the user confirms. The move and remove commands change the owner
 * collection, and each change of it re-evaluates whether this item can move up or down.
 */
using BR.XPath;

using DynamicData.Binding;

using EVVIVIO.Recorder.Actions;
using EVVIVIO.Recorder.Mvvm.Localization;
using EVVIVIO.Recorder.Picker;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Mvvm.ViewModels
{
    /// <summary>
    /// One recorded action in the recorder's list: its XPath can be checked on the screen and edited
    /// in the picker, and the action moved or removed.
    /// </summary>
    public partial class RecorderActionViewModel : ReactiveObject
    {
        /// <summary>Makes the view model of an action in the list that holds it.</summary>
        public delegate RecorderActionViewModel Factory(RecorderAction action, ObservableCollection<RecorderActionViewModel> owner);

        /// <summary>
        /// The list this view model sits in; position checks, moves and removal all go through it.
        /// </summary>
        private readonly ObservableCollection<RecorderActionViewModel> _owner;
        private readonly IElementPickerFactory _pickerFactory;
        private readonly IAbstractFactory<PickerViewModel> _pickerViewModelFactory;

        [Reactive]
        public partial string XPath { get; set; }

        [Reactive]
        public partial string? CheckResult { get; set; }

        public RecorderAction Action { get; }

        /// <summary>What the action does, e.g. "Type into element: hello".</summary>
        public string Title { get; }

        public ReactiveCommand<Unit, Unit> CheckXPathCommand { get; }

        public ReactiveCommand<Unit, Unit> EditXPathCommand { get; }

        public ReactiveCommand<Unit, Unit> MoveUpCommand { get; }

        public ReactiveCommand<Unit, Unit> MoveDownCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveCommand { get; }

        public Interaction<PickerViewModel, Unit> ShowPickerWindowInteraction { get; } = new();

        public RecorderActionViewModel(
            RecorderAction action,
            ObservableCollection<RecorderActionViewModel> owner,
            IElementPickerFactory pickerFactory,
            IAbstractFactory<PickerViewModel> pickerViewModelFactory)
        {
            Action = action;
            _owner = owner;
            _pickerFactory = pickerFactory;
            _pickerViewModelFactory = pickerViewModelFactory;
            XPath = XPathSettings.XPath;
            // Actions other than click and type are titled with their type name.
            Title = action switch
            {
                ClickElementRecorderAction => Resources.Action_ClickElement,
                TypeIntoElementRecorderAction type => $"{Resources.Action_TypeTextIntoElement}: {type.Text}",
                _ => action.GetType().Name
            };

            CheckXPathCommand = ReactiveCommand.CreateFromTask(CheckXPathAsync);
            EditXPathCommand = ReactiveCommand.CreateFromTask(EditXPathAsync);
            // Each change of the owner list recomputes whether this item is past the first place,
            // and StartWith gives the value before any change. An item no longer in the list gets
            // index -1 and cannot move up.
            MoveUpCommand = ReactiveCommand.Create(() => Move(-1),
                owner.ObserveCollectionChanges().Select(_ => Unit.Default).StartWith(Unit.Default).Select(_ => owner.IndexOf(this) > 0));
            // Enabled only strictly inside the list: with 3 items, the one at index 2 cannot move
            // down, and neither can an item no longer in the list (-1).
            MoveDownCommand = ReactiveCommand.Create(() => Move(1),
                owner.ObserveCollectionChanges().Select(_ => Unit.Default).StartWith(Unit.Default)
                    .Select(_ => owner.IndexOf(this) is var i && i >= 0 && i < owner.Count - 1));
            RemoveCommand = ReactiveCommand.Create(() => { owner.Remove(this); });
            CheckXPathCommand.ThrownExceptions.Subscribe(e => CheckResult = e.Message);
        }

        private XPathSettings XPathSettings
        {
            // Only click and type actions hold settings; any other action gets a new XPathSettings
            // on each read.
            get => Action switch
            {
                ClickElementRecorderAction click => click.XPathSettings,
                TypeIntoElementRecorderAction type => type.XPathSettings,
                _ => new XPathSettings()
            };
            set
            {
                // Other action types store nothing, yet XPath below still takes the new value.
                switch (Action)
                {
                    case ClickElementRecorderAction click:
                        click.XPathSettings = value;
                        break;
                    case TypeIntoElementRecorderAction type:
                        type.XPathSettings = value;
                        break;
                }

                XPath = value.XPath;
            }
        }

        private async Task CheckXPathAsync(CancellationToken cancellationToken)
        {
            // The picker comes from the action's own mode, not from any mode chosen in the view.
            var result = await _pickerFactory.Create(Action.RecorderMode)
                .HighlightElementsAsync(XPath, TimeSpan.FromSeconds(2), cancellationToken);
            CheckResult = result.IsFound
                ? string.Format(Resources.MatchingElementsFormat, result.Count)
                : Resources.FailedToHighlightElement;
        }

        private async Task EditXPathAsync()
        {
            var picker = _pickerViewModelFactory.Create();
            // The mode and element are set before the window is shown, so the picker's check,
            // reduce and complete commands start enabled.
            picker.PickerMode = Action.RecorderMode;
            picker.ElementInformationViewModel = new ElementInformationViewModel { XPathSettings = XPathSettings };
            await ShowPickerWindowInteraction.Handle(picker);
            // A cancel, or a confirm with no element, assigns no new settings to the action.
            if (picker.IsConfirmed && picker.ElementInformationViewModel != null)
            {
                XPathSettings = picker.ElementInformationViewModel.XPathSettings;
            }
        }

        private void Move(int offset)
        {
            var index = _owner.IndexOf(this);
            // ObservableCollection.Move raises a move change, which reruns the up and down checks
            // of every item in the list.
            _owner.Move(index, index + offset);
        }
    }
}
