/*
 * Keeps a single node's size and its step model's flowchart size in sync. Activate adds three
 * subscriptions to the caller's disposable bag. The first pushes the size to the step once,
 * without notification, when the node first has a size. The second pushes it with notification
 * each time a resize ends, and the third copies model size changes to the node.
 */
using BR.Logic;
using ReactiveUI;
using System;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.StepNodes
{
    internal sealed class SizeSynchronizationService
    {
        private readonly SingleNodeViewModel _node;
        /// <summary>
        /// Set while SetStepSize writes to the model, so that model size changes raised during that
        /// write are not copied back to the node.
        /// </summary>
        private bool _isModelUpdateInProcess = false;

        internal SizeSynchronizationService(SingleNodeViewModel node)
        {
            _node = node;
        }

        private AbstractStep? Step => _node.Step;


        internal void Activate(CompositeDisposable d)
        {
            BindSizeChangesOnCreated(d);
            BindSizeToModelOnDragCompleted(d);
            BindModelToViewModelChanges(d);
        }

        private void BindSizeChangesOnCreated(CompositeDisposable d)
        {
            _node.WhenAnyValue(x => x.HasSize)
                .Where(x => x)
                .Take(1)
                .Subscribe(_ => SetStepSize(_node, notifyScript: false))
                .DisposeWith(d);
        }

        /// <summary>
        /// Model changes are synchronized to ui from the side of PositionSynchronization service
        /// </summary>
        private void BindModelToViewModelChanges(CompositeDisposable d)
        {
            if (Step is null)
                return;

            Step.WhenAnyValue(s => s.WidthOnFlowchart, s => s.HeightOnFlowchart)
                .Subscribe(x =>
                {
                    // Unlike the position binding this one has no Skip, so the step's current size
                    // is applied at subscription if both values are set. The parent container is
                    // then resized recursively.
                    if (x.Item1 is null || x.Item2 is null || _isModelUpdateInProcess)
                        return;

                    _node.SetSize(x.Item1.Value, x.Item2.Value);

                    _node.ParentContainerNode?.UpdateSize(isRecursive: true);
                })
                .DisposeWith(d);
        }

        private void BindSizeToModelOnDragCompleted(CompositeDisposable d)
        {
            // If IsResizing starts false, Skip(1) drops that initial value, so only a return to
            // false after a resize writes the size with notifyScript set.
            _node.WhenAnyValue(x => x.IsResizing)
                .Where(x => x is false)
                .Skip(1)
                .Subscribe(_ => SetStepSize(_node, notifyScript: true))
                .DisposeWith(d);
        }

        internal void SetStepSize(NodeViewModel node, bool notifyScript = true)
        {
            _isModelUpdateInProcess = true;
            node.Step?.SetFlowchartStepSize(node.Width, node.Height, notifyScript: notifyScript);
            _isModelUpdateInProcess = false;
        }
    }
}
