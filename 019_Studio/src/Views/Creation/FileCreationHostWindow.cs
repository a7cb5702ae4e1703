/*
 * Hosts a routed creation wizard and lets the router's current page drive the window. The current
 * page sets the title. On file-creation pages, the create command drives a busy indicator and
 * blocks closing while it runs. Afterwards, the window closes with true, while the cancel command
 * closes it with false. Subscriptions last only while the window is activated, and a
 * directory-selection interaction is answered with a folder picker.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;

using ReactiveUI;

using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

public partial class FileCreationHostWindow : ReactiveWindow<FileCreationHostViewModel>
{
    public FileCreationHostWindow()
    {
        this.InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.OneWayBind(this.ViewModel, vm => vm.Router, v => v.RoutedViewHost.Router));

            // Replay(1).RefCount() shares one router subscription and hands each later subscriber
            // the latest page at once.
            var currentPageObservable = this.WhenAnyObservable(v => v.ViewModel.Router.CurrentViewModel).WhereNotNull().Replay(1).RefCount();

            var currentFileCreationPageObservable = currentPageObservable.OfType<FileCreationPageViewModel>().Replay(1).RefCount();

            d(Observable.Merge(
                currentPageObservable.OfType<CreationIntroPageViewModel>().Select(_ => Localization.UIElements.CreateNewPage_Header),
                currentPageObservable.OfType<ScriptCreationPageViewModel>().Select(_ => Localization.UIElements.FileCreationWindow_ScriptCreationTitle),
                currentPageObservable.OfType<ProjectCreationPageViewModel>().Select(_ => Localization.UIElements.FileCreationWindow_ProjectCreationTitle)
            ).BindTo(this, v => v.Title));

            // Switch follows only the current page's command, dropping the previous page's
            // IsExecuting stream after navigation.
            var createCommandIsExecutingObservable = currentFileCreationPageObservable
                .Select(x => x.CreateCommand.IsExecuting)
                .Switch()
                .Replay(1)
                .RefCount();

            d(createCommandIsExecutingObservable.BindTo(this, v => v.creationBusyIndicator.IsBusy));

            d(Observable.FromEventPattern<WindowClosingEventArgs>(
                    h => Closing += h,
                    h => Closing -= h)
                .WithLatestFrom(createCommandIsExecutingObservable)
                .Subscribe(tuple =>
                {
                    var (eventPattern, isExecuting) = tuple;
                    // WithLatestFrom drops Closing events that arrive before any IsExecuting
                    // value, so those closes go ahead uncancelled.
                    eventPattern.EventArgs.Cancel = isExecuting;
                }));

            // Each create result waits for IsExecuting to turn false, so the window closes only
            // after execution has fully ended.
            d(Observable.Merge(
                    currentFileCreationPageObservable
                        .Select(x => x.CreateCommand)
                        .Switch()
                        .Select(result => createCommandIsExecutingObservable
                            .Where(isExecuting => !isExecuting)
                            .Take(1)
                            .Select(_ => result))
                        .Switch()
                        .Select(_ => true),
                    currentFileCreationPageObservable.Select(x => x.CancelCommand).Switch().Select(_ => false))
                .Subscribe(result => this.Close(result)));
            d(this.BindInteraction(this.ViewModel, vm => vm.SelectDirectoryInteraction, HandleSelectDirectoryInteraction));
        });
    }

    private async Task HandleSelectDirectoryInteraction(IInteractionContext<Unit, string?> context)
    {
        var options = new FolderPickerOpenOptions
        {
            AllowMultiple = false
        };

        var folders = await this.StorageProvider.OpenFolderPickerAsync(options);
        // A dismissed picker or a folder without a local path yields null.
        var selectedFolder = folders is { Count: > 0 } ? folders[0].TryGetLocalPath() : null;

        context.SetOutput(selectedFolder);
    }
}
