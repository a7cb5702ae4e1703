using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>The rename dialog of a script file: closes with true once renamed.</summary>
public class RenameFileView : TextInputWindow<RenameFileViewModel>
{
    public RenameFileView()
        : base(UIElements.RenameFileView_Title, UIElements.RenameFileView_NewFileName, UIElements.RenameFileView_RenameFile,
            vm => vm.Name, vm => vm.Rename)
    {
    }
}
