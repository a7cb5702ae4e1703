/*
 * Default "run" command-line verb, which requires an "options" argument bound to
 * ApplicationOptions.
 */
using CommandLine;

namespace EVVIVIO.Recorder.CommandLine
{
    [Verb("run", isDefault: true)]
    public class RunOptions
    {
        private const string VerbName = "run";

        [Option("options", Required = true)]
        public string ApplicationOptions { get; set; } = "";
    }
}
