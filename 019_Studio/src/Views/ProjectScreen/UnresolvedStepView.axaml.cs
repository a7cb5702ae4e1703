using Avalonia.Controls;

namespace Studio.Views.ProjectScreen;

/// <summary>
/// A step whose activity could not be found: a blank icon, its title and a line that says so.
/// </summary>
public partial class UnresolvedStepView : UserControl
{
    public UnresolvedStepView()
    {
        InitializeComponent();
    }
}
