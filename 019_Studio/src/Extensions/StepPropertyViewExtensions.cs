using Avalonia.Controls;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Tools;

namespace Studio.Extensions;

internal static class StepPropertyViewExtensions
{
    /// <summary>Opens the expression editor of a step's property over the window.</summary>
    internal static async void ShowCodeEditorWindowHandler(Window owner, StepPropertyValueEditorViewModel viewModel)
        => await new ExpressionEditorWindow
        {
            ViewModel = viewModel,
            Title = viewModel.Title,
            Label = viewModel.StepPropertyValue.Property.ShortDescription ?? viewModel.StepPropertyValue.Property.ScreenName,
        }.ShowDialog<bool>(owner);

    // Its own contract, so that the panels' property views stay the default ones.
    [ViewContract(nameof(ExpressionEditorWindow))]
    private sealed class ExpressionEditorWindow() : TextInputWindow<StepPropertyValueEditorViewModel>(
        string.Empty, string.Empty, Localization.UIElements.OkButton, vm => vm.Expression, vm => vm.AcceptChangesCommand);
}
