/*
 * Avalonia window code-behind for editing a list of NuGet sources. Each time the window is
 * activated it binds the list, the selection, the name and source text boxes and the buttons to
 * the view model, and it releases them when the window is deactivated. The frozen flag of the
 * selected source is shared through replayed observables that lock the editing controls. Two
 * view-model interactions are handled here: one closes the window, and one opens a single-folder
 * picker that returns a local path or null.
 */
using System;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using DynamicData.Binding;
using DynamicData;

using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

using NLog;

namespace Studio.Views.ProjectScreen.Tools.DependencyManager
{
    public partial class NugetSourceManagerView : ReactiveWindow<NugetSourceManagerViewModel>
    {
        private static readonly Logger _logger = LogManager.GetLogger("NugetLogger");

        private readonly IObservable<bool> _isSourceFrozenObservable;
        private readonly IObservable<bool> _isSourceNotFrozenObservable;

        public NugetSourceManagerView()
        {
            InitializeComponent();

            _ = this.WhenAnyValue(v => v.ViewModel!.SelectedNugetSource.IsEditable)
                .Replay(1)
                .RefCount();
            // Replay(1).RefCount lets the many BindTo consumers share one WhenAnyValue
            // subscription, and any late subscriber gets the latest flag at once. The subscription
            // ends when the last binding is disposed.
            _isSourceFrozenObservable = this.WhenAnyValue(v => v.ViewModel!.SelectedNugetSource.IsFrozen)
                .Replay(1)
                .RefCount();
            // Inverse of the frozen flag for IsEnabled bindings. A frozen source (true) gives
            // false, which disables the control.
            _isSourceNotFrozenObservable = _isSourceFrozenObservable
                .Select(frozen => !frozen)
                .Replay(1)
                .RefCount();

            // The callback runs on each activation. Everything added to d is disposed on
            // deactivation, so bindings and the close log never outlive a single open window.
            this.WhenActivated(d => {
                RegisterBindings(d);
                _logger.Trace("The NuGet source editor window was open.");
                // The message is logged only when d is disposed, which marks the end of this
                // activation.
                Disposable.Create(_logger, logger => {
                    logger.Trace("The NuGet source editor window was closed.");
                }).DisposeWith(d);
            });
        }

        private void RegisterBindings(CompositeDisposable d)
        {
            // A frozen source leaves its name text box both disabled and read-only.
            _isSourceNotFrozenObservable.BindTo(nameTextBox, x => x.IsEnabled).DisposeWith(d);
            _isSourceFrozenObservable.BindTo(nameTextBox, x => x.IsReadOnly).DisposeWith(d);
            this.Bind(ViewModel!, 
                vm => vm.SelectedNugetSource.Name,
                v => v.nameTextBox.Text)
                .DisposeWith(d);

            _isSourceNotFrozenObservable.BindTo(sourceTextBox, x => x.IsEnabled).DisposeWith(d);
            _isSourceFrozenObservable.BindTo(sourceTextBox, x => x.IsReadOnly).DisposeWith(d);
            this.Bind(ViewModel!, 
                vm => vm.SelectedNugetSource.Source,
                v => v.sourceTextBox.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel!, 
                vm => vm.NugetSources,
                v => v.itemsListBox.ItemsSource)
                .DisposeWith(d);
            // This binding is two-way. Picking a list item replaces SelectedNugetSource, which
            // re-drives the frozen observables and the name and source bindings for the new item.
            this.Bind(ViewModel!, 
                vm => vm.SelectedNugetSource,
                v => v.itemsListBox.SelectedItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel!, 
                vm => vm.AddNugetSourceCommand,
                v => v.addItemButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel!, 
                vm => vm.RemoveNugetSourceCommand,
                v => v.removeItemButton)
                .DisposeWith(d);
            // The remove button is also tied to the not-frozen flag, so a frozen source cannot be
            // removed through it.
            _isSourceNotFrozenObservable.BindTo(removeItemButton, x => x.IsEnabled).DisposeWith(d);
            this.BindCommand(ViewModel!, 
                vm => vm.SelectLocalPathCommand,
                v => v.selectPathButton)
                .DisposeWith(d);
            _isSourceNotFrozenObservable.BindTo(selectPathButton, x => x.IsEnabled).DisposeWith(d);
            this.BindCommand(ViewModel!, 
                vm => vm.SaveNugetSourcesCommand,
                v => v.okButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel!, 
                vm => vm.CancelCommand,
                v => v.cancelButton)
                .DisposeWith(d);

            // Switch drops the change set of the previous collection whenever NugetSources is
            // replaced. Each added item is scrolled into view, so a newly added source is visible.
            this
                .WhenAnyValue(v => v.ViewModel!.NugetSources)
                .Select(sources => sources.ToObservableChangeSet())
                .Switch()
                .OnItemAdded(item => itemsListBox.ScrollIntoView(item))
                .Subscribe()
                .DisposeWith(d);

            this.BindInteraction(ViewModel!, 
                vm => vm.CloseInteraction,
                HandleCloseInteraction)
                .DisposeWith(d);

            this.BindInteraction(ViewModel!, 
                vm => vm.OpenFolderBrowserDialogInteraction,
                HandleOpenFolderBrowserDialogInteractionAsync)
                .DisposeWith(d);
        }

        /// <summary>
        /// Closes the window and completes the interaction with Unit, so the view model's pending
        /// Handle call can finish.
        /// </summary>
        private IObservable<Unit> HandleCloseInteraction(IInteractionContext<Unit, Unit> context)
        {
            Close();
            context.SetOutput(Unit.Default);
            return Observable.Return(Unit.Default);
        }

        private async Task HandleOpenFolderBrowserDialogInteractionAsync(IInteractionContext<Unit, string> context)
        {
            var options = new FolderPickerOpenOptions
            {
                AllowMultiple = false,
            };
            var dirs = await StorageProvider.OpenFolderPickerAsync(options);
            // The output is null when the picker is cancelled, returns other than one folder, or
            // returns a folder with no local file-system path. Otherwise the output is that path
            // string.
            if (dirs == null || dirs.Count != 1 || dirs[0].TryGetLocalPath() is not { } path)
            {
                context.SetOutput(null);
                return;
            }
            context.SetOutput(path);
        }
    }
}
