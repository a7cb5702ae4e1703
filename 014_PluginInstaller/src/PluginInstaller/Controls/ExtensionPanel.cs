namespace PluginInstaller.Controls;

/// <summary>The shared extension panel, under the name the installer's views use.</summary>
public class ExtensionPanel : UI.Controls.ExtensionPanel
{
}
