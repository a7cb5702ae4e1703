namespace Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces;

/// <summary>Makes a Visual Studio solution in which the user writes steps (activities) of their own.</summary>
public interface ISolutionGenerator
{
    /// <summary>
    /// Writes a solution named <paramref name="name"/> into <paramref name="folder"/>, with one class library that
    /// references the suite's engine and holds a sample step.
    /// </summary>
    /// <returns>The path of the <c>.sln</c> file.</returns>
    /// <exception cref="IOException">The solution or its project's folder is already there.</exception>
    string Generate(string folder, string name);
}
