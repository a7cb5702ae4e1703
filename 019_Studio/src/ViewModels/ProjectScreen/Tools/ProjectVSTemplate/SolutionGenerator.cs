/*
 * Writes a new Visual Studio solution for a library of steps to disk. It checks the name, refuses
 * to overwrite anything, and then writes the project file, a sample step and the .sln file, in
 * that order. The Namespace helper turns the name into the project's root namespace. The .sln
 * refers to the project by the relative path name\name.csproj, so both are placed under the same
 * folder.
 */
using System.Text;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces;

namespace Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate;

/// <summary>
/// An SDK-style <c>net10.0</c> class library that references the engine (<c>Core.dll</c>) the Studio runs on, from the
/// Studio's own folder, so that its build is a package of steps for the Studio's version.
/// </summary>
public sealed class SolutionGenerator : ISolutionGenerator
{
    /// <summary>The C# project type of Visual Studio solutions.</summary>
    private const string CSharpProjectType = "FAE04EC0-301F-11D3-BF4B-00C04F79EFBC";

    /// <exception cref="ArgumentException">The name is empty or not a valid file name.</exception>
    public string Generate(string folder, string name)
    {
        // This runs before anything is touched on disk; "." and ".." would name the folder itself
        // or its parent rather than a new entry.
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name is "." or "..")
            throw new ArgumentException($"'{name}' can't name a solution.", nameof(name));

        // GetFullPath makes the folder absolute, so the next line gets a real parent. For example,
        // folder "out" and name "Lib" give <current dir>/out/Lib.sln and the project folder
        // <current dir>/out/Lib.
        var solutionPath = Path.Combine(Path.GetFullPath(folder), name + ".sln");
        var projectFolder = Path.Combine(Path.GetDirectoryName(solutionPath)!, name);
        if (File.Exists(solutionPath) || Directory.Exists(projectFolder))
            throw new IOException($"{solutionPath} or the folder {projectFolder} is already there.");

        var rootNamespace = Namespace(name);
        Directory.CreateDirectory(projectFolder);
        // Escape keeps the project XML valid when the install path holds & or <. Private false
        // keeps Core.dll out of the build output, so the Studio's own copy is the one loaded.
        File.WriteAllText(Path.Combine(projectFolder, name + ".csproj"), $"""
            <Project Sdk="Microsoft.NET.Sdk">
              <PropertyGroup>
                <TargetFramework>net10.0</TargetFramework>
                <RootNamespace>{rootNamespace}</RootNamespace>
                <ImplicitUsings>enable</ImplicitUsings>
                <Nullable>enable</Nullable>
              </PropertyGroup>
              <ItemGroup>
                <Reference Include="Core">
                  <HintPath>{System.Security.SecurityElement.Escape(Path.Combine(AppContext.BaseDirectory, "Core.dll"))}</HintPath>
                  <Private>false</Private>
                </Reference>
              </ItemGroup>
            </Project>

            """);
        // In a $$ raw string, single braces stay literal C#, and only {{rootNamespace}} is filled
        // in.
        File.WriteAllText(Path.Combine(projectFolder, "SampleActivity.cs"), $$"""
            using BR.Core;

            namespace {{rootNamespace}};

            /// <summary>A step of this library: the Studio lists it once the library's package is added to a project.</summary>
            public class SampleActivity : Activity
            {
                public string Text { get; set; } = "Hello";

                public override void Execute(int? optionID)
                {
                    Logger.Debug(Text);
                }
            }

            """);

        // The "B" format wraps the id in braces. The same id ties the Project line to its
        // configuration entries below.
        var projectId = Guid.NewGuid().ToString("B").ToUpperInvariant();
        var solution = new StringBuilder()
            .AppendLine("Microsoft Visual Studio Solution File, Format Version 12.00")
            .AppendLine("# Visual Studio Version 17")
            .AppendLine($"Project(\"{{{CSharpProjectType}}}\") = \"{name}\", \"{name}\\{name}.csproj\", \"{projectId}\"")
            .AppendLine("EndProject")
            .AppendLine("Global")
            .AppendLine("\tGlobalSection(SolutionConfigurationPlatforms) = preSolution")
            .AppendLine("\t\tDebug|Any CPU = Debug|Any CPU")
            .AppendLine("\t\tRelease|Any CPU = Release|Any CPU")
            .AppendLine("\tEndGlobalSection")
            .AppendLine("\tGlobalSection(ProjectConfigurationPlatforms) = postSolution");
        // Each solution configuration maps to the project's configuration of the same name.
        // ActiveCfg selects it, and Build.0 makes it build.
        foreach (var configuration in new[] { "Debug", "Release" })
        {
            solution.AppendLine($"\t\t{projectId}.{configuration}|Any CPU.ActiveCfg = {configuration}|Any CPU")
                    .AppendLine($"\t\t{projectId}.{configuration}|Any CPU.Build.0 = {configuration}|Any CPU");
        }

        solution.AppendLine("\tEndGlobalSection").AppendLine("EndGlobal");
        File.WriteAllText(solutionPath, solution.ToString());
        return solutionPath;
    }

    /// <summary>The name made a C# namespace: letters, digits and '_' in dot-separated parts, none starting with a digit.</summary>
    private static string Namespace(string name)
    {
        // RemoveEmptyEntries keeps every part non-empty, so part[0] is safe. For example,
        // "my-lib.2x" becomes "my_lib" and "_2x", giving "my_lib._2x".
        var parts = name.Split('.', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => new string(part.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray()))
            .Select(part => char.IsDigit(part[0]) ? "_" + part : part);
        // A name such as "..." passes validation but leaves no parts, so the fallback "Steps" is
        // used.
        return string.Join('.', parts) is { Length: > 0 } result ? result : "Steps";
    }
}
