// Studio.Core is imported in every file of the Studio: IStudioPlatformOptions and PlatformHelper
// are used by files that name no using for them (App.Runtime.Init.cs, Splat/MutableResolverExtensions.cs,
// Views/ProjectScreen/ScriptDocumentView.DragDrop.axaml.cs). Studio.Core holds only these two types, so
// the import hides no other name.
global using Studio.Core;
