using Newtonsoft.Json;

namespace Runner.Core.Models.Parameters;

/// <summary>
/// The content of a contact's parameters.json: the project's parameter sets, the default one
/// first. Every set is kept in <see cref="Collections"/>, where the contact migrations look.
/// </summary>
public class CollectionParameters
{
    public List<ProjectParameters> Collections { get; set; } = new();

    /// <summary>
    /// The set used when no set is named: the first one; null when there is none.
    /// </summary>
    [JsonIgnore]
    public ProjectParameters? DefaultParametersCollection => Collections.FirstOrDefault();

    /// <summary>
    /// Puts the set first, so it becomes the default; an earlier default stays as a further set.
    /// </summary>
    public void AddDefaultCollection(ProjectParameters projectParameters)
    {
        ArgumentNullException.ThrowIfNull(projectParameters);

        Collections.Insert(0, projectParameters);
    }

    /// <summary>
    /// Replaces the default set, or adds it when there is none.
    /// </summary>
    public void UpdateDefaultCollection(ProjectParameters projectParameters)
    {
        ArgumentNullException.ThrowIfNull(projectParameters);

        if (Collections.Count == 0)
        {
            Collections.Add(projectParameters);
        }
        else
        {
            Collections[0] = projectParameters;
        }
    }
}
