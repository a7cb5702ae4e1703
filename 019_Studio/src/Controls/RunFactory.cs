using System.Linq;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace Studio.Controls;

// Run factory. As a rule of thumb, Run elements in the representation are only created once per window open and are never destroyed.
internal sealed class RunFactory : RepresentationItemFactory<Run>
{
    internal RunFactory() { }

    // Either creates a new Run (if none are cached) or reassigns a cached run (changing the text and the baseline alignment).
    internal Run GetCachedRunOrCreateNew(string text, BaselineAlignment baselineAlignment)
    {
        // Any cached Run will do, because both text and baseline alignment are overwritten.
        var run = _cachedItems.FirstOrDefault();
        if (run is null)
            run = CreateRun(text, baselineAlignment);
        else
            ConfigureRun(run, text, baselineAlignment);

        // Kept in the displayed set until the next CacheAllDisplayedItems, so it cannot be handed
        // out again meanwhile.
        _displayedItems.Add(run);
        _cachedItems.Remove(run);
        return run;
    }

    private Run CreateRun(string text, BaselineAlignment baselineAlignment)
    {
        var run = new Run();
        ConfigureRun(run, text, baselineAlignment);
        return run;
    }
    
    private void ConfigureRun(Run run, string text, BaselineAlignment baselineAlignment)
    {
        run.Text             = text;
        run.BaselineAlignment = baselineAlignment;
    }
}
