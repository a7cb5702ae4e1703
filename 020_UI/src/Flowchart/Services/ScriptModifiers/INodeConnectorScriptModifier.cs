/*
 * Activate takes a CompositeDisposable, and Deactivate takes no arguments.
 */
using System.Reactive.Disposables;
using UI.Flowchart.Services.ArrowsGenerators;

namespace UI.Flowchart.Services.ScriptModifiers;
internal interface INodeConnectorScriptModifier
{
    internal void Activate(CompositeDisposable d);
    internal void Deactivate();
}
