/*
 * Application run modes, numbered from 1, so the default zero matches none of them.
 */
namespace EVVIVIO.Recorder.Options
{
    public enum AppRunMode
    {
        Recorder = 1,
        Picker = 2,
        Scraper = 3
    }
}
