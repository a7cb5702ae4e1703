/*
 * Builds the script document view and, while it is active, keeps the view model's tree step list
 * as a sorted live copy of its step source.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.ReactiveUI;
using DynamicData;
using ReactiveUI;
using Studio.Extensions;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen;

public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
    public ScriptDocumentView()
    {
        AvaloniaXamlLoader.Load(this);

        // The pipeline is created on each activation and torn down through the disposable on
        // deactivation; ViewModel must already be set by then.
        this.WhenActivated(disposable =>
        {
            // Sorts each change set with StepTree.Comparer, mirrors it into TreeStepList, disposes
            // removed items, and runs only once subscribed.
            ViewModel!.TreeStepListSource.Source.Connect()
                .Sort(StepTree.Comparer!)
                .Bind(ViewModel!.TreeStepList)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(disposable);
        });
    }
}
