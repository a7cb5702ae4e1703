/*
 * Exposes one AbstractStep as a read-only property.
 */
using BR.Logic;

namespace UI.Flowchart.ViewModels;

public interface IStepProvider
{
    AbstractStep Step { get; }
}
