using BR.Logic;

namespace EvvivioRpa.Nuget
{
    /// <summary>Loads the NuGet packages (step libraries) that a project depends on.</summary>
    public interface IRpaPackageManager
    {
        Task LoadPackagesAsync(Project project, CancellationToken cancellationToken);
    }
}
