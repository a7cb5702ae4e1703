namespace Studio.Assistive;

/// <summary>
/// Opens pages of the knowledge base in the user's browser. The knowledge base's address is a
/// setting of this machine (<c>EVVIVIO_KNOWLEDGE_BASE_URL</c>); with none set, nothing opens.
/// </summary>
public static class KnowledgeBaseManager
{
    private const string ActivationInstructionsPage = "activation";

    /// <summary>Opens the page that tells how to get and load a licence.</summary>
    public static void OpenActivationInstructionsPage() => OpenPage(ActivationInstructionsPage);

    /// <summary>Opens the page of an activity, named by its type.</summary>
    public static void OpenActivityPage(Type activityType) => OpenPage($"activities/{activityType.FullName}");

    private static void OpenPage(string page)
    {
        var address = Environment.GetEnvironmentVariable("EVVIVIO_KNOWLEDGE_BASE_URL");
        if (string.IsNullOrWhiteSpace(address))
        {
            return;
        }

        Helpers.OpenLinkHelper.Open($"{address.TrimEnd('/')}/{page}");
    }
}
