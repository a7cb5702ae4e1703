using Avalonia.Controls;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Panels;

namespace Studio.Extensions;

internal static class StepPropertyViewExtensions
{
    /// <summary>Opens the expression editor of a step's property over the window.</summary>
    internal static async void ShowCodeEditorWindowHandler(Window owner, StepPropertyValueEditorViewModel viewModel)
        => await PropertyEditorWindow.ShowAsync(owner, new PropertyEditorScreenViewModel(viewModel));
}
