using System.Reactive.Disposables;
using ReactiveUI;
using BR.Logic;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes
{
    public class CommentNodeViewModel : SingleNodeViewModel
    {
        private string? _comment;

        public override string? Comment
        {
            get => _comment;
            set => this.RaiseAndSetIfChanged(ref _comment, value);
        }

        public CommentNodeViewModel(ContainerNodeViewModel parentContainerNode, CommentStep step, FlowchartViewModel flowchart)
            : base(parentContainerNode, step, flowchart)
        {
            // Not using source generator because we want to overwrite comment from ShapeViewModel's comment property.
            // The step's text is propagated to the comment and back.
            this.WhenActivated(d =>
            {
                // The step's text flows into Comment, and the binding on line 65 writes Comment
                // back to the step.
                step.WhenAnyValue(x => x.Text)
                    .BindTo(this, x => x.Comment)
                    .DisposeWith(d);

                // Both bindings live only while the view model is activated and are disposed on
                // deactivation, after which edits no longer reach the step.
                this.WhenAnyValue(x => x.Comment)
                    .BindTo(step, x => x.Text)
                    .DisposeWith(d);
            });
        }
    }
}
