using System.Collections.Generic;
using CommandLine;

namespace PluginInstaller.CommandLine;

/// <summary>The console form: <c>PluginInstaller &lt;type&gt; [&lt;type&gt;...]</c>, each an <c>ExtensionTypes</c> name.</summary>
public class RunOptions
{
    [Value(0, MetaName = "types", Min = 1, Required = true, HelpText = "The extensions to install, by type name.")]
    public IEnumerable<string> AppRunMode { get; set; } = [];
}
