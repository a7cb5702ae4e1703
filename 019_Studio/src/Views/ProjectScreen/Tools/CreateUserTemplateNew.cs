using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>The dialog that names a new user template: closes with true on Create.</summary>
public class CreateUserTemplateNew : TextInputWindow<CreateUserTemplateViewModelNew>
{
    public CreateUserTemplateNew()
        : base(UIElements.CreateUserTemplate_Title, UIElements.CreateUserTemplate_NameTemplate, UIElements.CreateUserTemplate_Apply,
            vm => vm.TemplateName, vm => vm.Create)
    {
    }
}
