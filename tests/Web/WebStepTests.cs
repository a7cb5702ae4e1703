/*
 * Runs the launch, send-keys and click steps through the script engine on pages from the
 * CoreBrowser fixture. One test launches locally, types into an input, stores the typed value and
 * follows a link; the other launches for another runtime kind through an in-process agent. Each
 * test ends any browsers before and after it runs, so leftovers from one test do not change what
 * another sees or counts.
 */
using Activities.Web;
using BR.Logic;
using BR.Logic.Processor;
using Web.Core;

namespace Tests.Web;

/// <summary>The launch, send-keys and click steps run by the engine, on the CoreBrowser stand-in.</summary>
[Collection("CoreBrowser")]
public class WebStepTests(CoreBrowserFixture fixture)
{
    /// <summary>
    /// Unlike the smart-step helper, this one adds no default expressions, so every step names its
    /// browser itself.
    /// </summary>
    private static ExecutableStep Step<T>(int? option, params (string Name, string Expression)[] expressions)
    {
        var step = (ExecutableStep)StepFactory.Create(typeof(T));
        step.SelectedOptionId = option;
        foreach (var (name, expression) in expressions)
        {
            step.SetPropertyExpression(name, expression);
        }

        return step;
    }

    [Fact]
    public void A_script_launches_the_browser_types_into_an_input_and_clicks_a_link()
    {
        fixture.EndBrowsers();
        var launch = Step<LaunchChrome>(0, ("URL", $"\"{fixture.Page("page1.html")}\""), ("LaunchArgs", "\"--no-sandbox\""), ("Timeout", "20"));
        // A plain value naming the variable that receives the launched browser, which the later
        // steps and the context read as browser.
        launch.SetPropertyValue("Browser", "browser");
        var script = new Script();
        // Lets the PropertySet expression use ElementSearchBy without its namespace.
        script.Namespaces.Add("Web.Core");
        script.Logic.Insert(0, new AbstractStep[]
        {
            launch,
            Step<SendKeysInElement>(null, ("Browser", "browser"), ("SearchString", "\"//input[@id='name']\""), ("Keys", "\"robot\"")),
            new PropertySet { VariableName = "typed", Expression = "browser.FindElement(\"//input[@id='name']\", ElementSearchBy.XPath, 1000, () => { }).GetProperty(\"value\")" },
            Step<ClickElement>(null, ("Browser", "browser"), ("SearchString", "\"//a[@id='next']\"")),
        }, false);

        var processor = new ScriptProcessor(script);
        processor.Run();

        // No context was passed in, so the processor made its own, and the variable set by
        // PropertySet is read from there.
        Assert.Equal("robot", processor.Context.Get("typed"));
        Assert.EndsWith("page2.html", ((WebBrowser)processor.Context.Get("browser")!).URL);
        fixture.EndBrowsers();
    }

    [Fact]
    public async Task A_launch_step_for_a_citrix_session_runs_in_the_agent_there()
    {
        fixture.EndBrowsers();
        await using var agent = new CitrixAgent.CitrixAgentStandIn();
        // The agent's address is registered before the script runs, so the launch step can reach
        // it.
        CitrixAgent.CitrixAgentStandIn.RegisterClient(agent.Address);
        var launch = Step<LaunchChrome>(0, ("URL", $"\"{fixture.Page("page1.html")}\""), ("LaunchArgs", "\"--no-sandbox\""), ("Timeout", "20"));
        launch.SetPropertyValue("RuntimerKind", RuntimerKind.Citrix);
        var script = new Script();
        script.Logic.Insert(0, new AbstractStep[] { launch }, false);

        new ScriptProcessor(script).Run();

        // Exactly one browser host process is expected once the agent has launched it.
        Assert.Single(fixture.HostProcesses());
        fixture.EndBrowsers();
    }
}
