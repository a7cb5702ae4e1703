/*
 * Runs the smart click, smart input and data extraction steps through the script engine on the
 * shared browser, with the engine client pointed at the URL of the service fixture. Run builds a
 * fresh context that holds the browser and engine under the names used in the steps' expressions,
 * puts the single step into an empty script and runs it. Step creates the step and sets the
 * browser, engine and a 30 second timeout before the test's own expressions. Being in the Selenium
 * collection, these tests share the browser and run alone.
 */
using System.Data;
using Activities.SmartWeb;
using Activities.SmartWeb.Activities;
using BR.Engine;
using BR.Logic;
using BR.Logic.Processor;
using EVVIVIO.GPT.Engine;
using Tests.GPT;
using Web.Core;

namespace Tests.Web;

/// <summary>The smart steps run by the engine on chromium, with the GPT service's stand-in choosing the elements.</summary>
[Collection("Selenium")]
public class SmartWebTests(SeleniumFixture fixture, GptServiceFixture service) : IClassFixture<GptServiceFixture>
{
    private Context Run(AbstractStep step)
    {
        var context = new Context();
        // The names browser and gpt must match the expressions that Step assigns to the Browser
        // and GPTEngine properties.
        context.Set("browser", typeof(WebBrowser), fixture.Browser);
        context.Set("gpt", typeof(PIXGPTEngine), new PIXGPTEngine(service.Url));
        var script = new Script();
        script.Logic.Insert(0, [step], false);
        new ScriptProcessor(script, context).Run();
        return context;
    }

    private static ExecutableStep Step<T>(int? option, params (string Name, string Expression)[] expressions)
    {
        var step = (ExecutableStep)StepFactory.Create(typeof(T));
        step.SelectedOptionId = option;
        // Expressions are source text: browser and gpt are variable names and 30 is a numeric
        // literal, which is why the test's strings carry their own quotes.
        foreach (var (name, expression) in new[] { ("Browser", "browser"), ("GPTEngine", "gpt"), ("TimeoutSeconds", "30") }.Concat(expressions))
        {
            step.SetPropertyExpression(name, expression);
        }

        return step;
    }

    private string Text(string id) => fixture.Browser.FindElement($"//*[@id='{id}']", ElementSearchBy.XPath, 0, () => { }).GetText();

    [Fact]
    public void Smart_click_and_smart_input_act_on_the_described_elements()
    {
        fixture.OpenPage();

        Run(Step<SmartClick>(null, ("ElementDescription", "\"the Press button\"")));
        Run(Step<SmartInput>(0, ("ElementDescription", "\"the name text field\""), ("InputText", "\"Ada\"")));

        Assert.Equal("clicked", Text("out"));
        Assert.Equal("Ada", fixture.Browser.FindElement("//input[@id='name']", ElementSearchBy.XPath, 0, () => { }).GetProperty("value"));
    }

    [Fact]
    public void Smart_extraction_puts_the_rows_of_a_list_into_a_table()
    {
        // Replaces the body with a three-item list, for example 'Pear 2' becomes <li><b>Pear</b>
        // <i>2 EUR</i></li>; the next test's OpenPage restores the page.
        fixture.Browser.ExecuteJSCode("document.body.innerHTML = '<ul>' + ['Apple 1', 'Pear 2', 'Plum 3'].map(function (f) { " +
            "var p = f.split(' '); return '<li><b>' + p[0] + '</b> <i>' + p[1] + ' EUR</i></li>'; }).join('') + '</ul>'; return 1;", 5000);
        var step = Step<SmartWebDataExtractionActivity>(null, ("MinExpectedItems", "3"),
            ("ColumnsDefinition", "new System.Collections.Generic.Dictionary<string, string> { [\"Fruit\"] = \"fruit name\", [\"Price\"] = \"price\" }"));
        // Set as a plain value rather than an expression: it names the context variable that
        // receives the table read back after Run.
        step.SetPropertyValue("ExtractedData", "table");

        var table = (DataTable)Run(step).Get("table")!;

        Assert.Equal(3, table.Rows.Count);
        // Row 1 is the second list item, so the rows must keep document order.
        Assert.Equal("Pear", table.Rows[1]["Fruit"]);
    }
}
