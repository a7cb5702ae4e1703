namespace Studio.Controls;

/// <summary>The shared extension panel, under the name the settings screen's views use.</summary>
public class ExtensionPanel : UI.Controls.ExtensionPanel
{
}
