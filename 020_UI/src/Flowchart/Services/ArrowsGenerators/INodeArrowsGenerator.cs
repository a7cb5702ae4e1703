/*
 * Contract for managing a node's output arrows, whose members are all internal. Activate and
 * Deactivate take no arguments. Creating, removing and updating arrows run asynchronously, and the
 * generated arrows are exposed read-only.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.ArrowsGenerators;
internal interface INodeArrowsGenerator
{
    internal ReadOnlyCollection<ArrowViewModel> GeneratedOutputArrows { get; }

    internal void Activate();
    internal void Deactivate();
    internal Task CreateAndDragArrowAsync(NodeConnectorViewModel outputConnector);
    internal Task RemoveArrowAsync(ArrowViewModel arrow);
    internal Task UpdateArrowsAsync();
}
