namespace Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

/// <summary>The dialog that saves the open project as a user template.</summary>
public interface ICreateUserTemplateViewModel
{
    string TemplateName { get; set; }
}
