/*
 * Checks one web robot from end to end. The project it writes launches Chrome on a page served by
 * CoreBrowserFixture, types into an input, reads the value back, follows a link and reads the next
 * page's paragraph. The robot shows both values in a message box, and the test runs it from the
 * Runner's window and checks the chat. The fixture's browsers are ended before the run and after
 * it.
 */
using Avalonia.Headless.XUnit;
using EvvivioRpa.Helpers.Pipes.Services;
using Splat;
using Tests.Web;

namespace Tests.Runner;

/// <summary>A robot with web steps run from the Runner's window, on the stand-in browser.</summary>
[Collection("CoreBrowser")]
public class RunnerWebTests(CoreBrowserFixture browsers)
{
    [AvaloniaFact]
    public async Task A_project_with_web_steps_launches_the_browser_types_clicks_and_reads_to_its_finish()
    {
        // The Runner program has the steps' libraries beside it: the robots it runs find them there.
        Assert.Contains("\"Activities.SmartWeb/", File.ReadAllText(Path.ChangeExtension(RunnerProgramTests.Program, ".deps.json")));
        var folder = Directory.CreateTempSubdirectory("runner-web-").FullName;
        // In a $$ raw string only {{browsers.Page(...)}} is interpolated, giving the page address,
        // while single braces stay JSON.
        File.WriteAllText(Path.Combine(folder, "Main.pix"), $$"""
            { "Namespaces": [ "Web.Core" ],
              "Parameters": [ { "Name": "browser", "Type": "Web.Core.WebBrowser" }, { "Name": "typed", "Type": "System.String" }, { "Name": "read", "Type": "System.String" } ],
              "Steps": [
                { "Activity": "Activities.Web.LaunchChrome, Activities.Web", "Option": 0, "Properties": { "URL": { "Value": "{{browsers.Page("page1.html")}}" },
                  "LaunchArgs": { "Value": "--no-sandbox" }, "Timeout": { "Value": 20 }, "Browser": { "Value": "browser" } } },
                { "Activity": "Activities.Web.SendKeysInElement, Activities.Web", "Properties": { "Browser": { "Expression": "browser" },
                  "SearchString": { "Value": "//input[@id='name']" }, "Keys": { "Value": "robot" } } },
                { "Kind": "Set", "Variable": "typed", "Expression": "browser.FindElement(\"//input[@id='name']\", ElementSearchBy.XPath, 1000, () => { }).GetProperty(\"value\")" },
                { "Activity": "Activities.Web.ClickElement, Activities.Web", "Properties": { "Browser": { "Expression": "browser" }, "SearchString": { "Value": "//a[@id='next']" } } },
                { "Kind": "Set", "Variable": "read", "Expression": "browser.FindElement(\"//p\", ElementSearchBy.XPath, 1000, () => { }).GetText()" },
                { "Activity": "Activities.Interactive.SimpleMessageBox, Interactive.Runner", "Properties": { "Text": { "Expression": "$\"Typed {typed}, read {read}\"" } } } ] }
            """);
        File.WriteAllText(Path.Combine(folder, "WebDemo.pixproj"), """{ "Name": "WebDemo", "FormatVersion": 1, "Files": [ { "Path": "Main.pix", "IsMain": true } ] }""");
        // Ends any browser left over from earlier tests in the CoreBrowser collection before the
        // robot launches its own.
        browsers.EndBrowsers();
        using var host = new RunnerHost();
        // CoreBrowser keeps the first socket service it finds for the whole process: the tests' one.
        Locator.CurrentMutable.RegisterConstant<IWebHostMessageService>(browsers.Service);
        var task = await RunnerRobotTests.AddAndSelectAsync(host, folder);

        // Runs the selected task until its robot finishes.
        await RunnerRobotTests.RunToTheEndAsync(host.ViewModel, task);

        // The message joins what was typed into the input with the paragraph text of the page the
        // link led to.
        Assert.True(RunnerRobotTests.Shows(host.ViewModel.ActiveChatViewModel!, "Typed robot, read Second page"));
        // Ends the browser the robot launched, so later tests in the collection start without it.
        browsers.EndBrowsers();
    }
}
