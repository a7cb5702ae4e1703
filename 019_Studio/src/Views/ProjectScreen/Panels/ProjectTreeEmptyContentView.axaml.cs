/*
 * Links the placeholder shown for an empty project tree to its view model. While the view is
 * active, the create-project button runs CreateProject and a file-creation interaction handler is
 * registered. Both are disposed when the view deactivates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System.Reactive.Disposables;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class ProjectTreeEmptyContentView : ReactiveUserControl<ProjectTreeEmptyContentViewModel>
    {
        public ProjectTreeEmptyContentView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.BindCommand(ViewModel, vm => vm.CreateProject, v => v.createProjectButton)
                    .DisposeWith(d);

                this.BindFileCreationInteraction<ProjectTreeEmptyContentViewModel, ProjectTreeEmptyContentView>(ViewModel)
                    .DisposeWith(d);
            });
        }
    }
}
