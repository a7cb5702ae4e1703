/*
 * Runs each engine operation against a live service whose Url comes from the shared collection
 * fixture. Every test builds a fresh engine through the Engine property, sends small inputs, and
 * checks the answers loosely. Depending on the operation, that means non-empty text, the right
 * name, index, id or path, or similar items falling into one cluster. The last test drives the
 * configurator through an environment variable, setting and clearing it around reads of
 * Instance.Engine.
 */
using EVVIVIO.GPT.Engine;
using EVVIVIO.GPT.Engine.Core;
using EVVIVIO.GPT.Engine.Core.Models.Chat;
using EVVIVIO.GPT.Engine.Core.Models.Desktop;
using EVVIVIO.GPT.Engine.Core.Models.Functions;
using GPT.Core.Models;
using Studio.GPT;

namespace Tests.GPT;

/// <summary>
/// Tests in one xUnit collection share the fixture and do not run in parallel with each other.
/// </summary>
[Collection("GPT service")]
public class EngineTests(GptServiceFixture service)
{
    /// <summary>
    /// Each read builds a new engine for the fixture's Url.
    /// </summary>
    private PIXGPTEngine Engine => new(service.Url);

    /// <summary>
    /// The Parent is the XPath cut before its last slash: "/html/body/form/label[1]" gives
    /// "/html/body/form". Attribute names must be distinct, or ToDictionary throws.
    /// </summary>
    private static HtmlElement Element(string id, string type, string xpath, string text, params (string Name, string Value)[] attributes) => new()
    {
        Id = id,
        Type = type,
        XPath = xpath,
        Parent = xpath[..xpath.LastIndexOf('/')],
        Text = text,
        Attributes = attributes.ToDictionary(a => a.Name, a => a.Value)
    };

    [Fact]
    public async Task Text_operations_answer_through_the_engine()
    {
        var engine = Engine;
        var ct = CancellationToken.None;

        Assert.True(await engine.IsConnectionEstablished(ct));
        Assert.False(string.IsNullOrWhiteSpace(await engine.CompleteQuery("Write a greeting.", new GPTQueryOptions { Temperature = 0.2f }, "Be brief.", ct)));
        Assert.False(string.IsNullOrWhiteSpace(await engine.CompleteChat([new ChatMessage { Role = "user", Content = "Hello there." }], new(), ct)));
        var weather = new Function { Name = "GetWeather", Description = "Tells the weather forecast for a city" };
        var mail = new Function { Name = "SendMail", Description = "Sends an e-mail message to a person" };
        // SendMail is listed first, so a right answer cannot come from taking the first function.
        Assert.Equal("GetWeather", (await engine.SelectFunction([new ChatMessage { Role = "user", Content = "Will it rain in Paris tomorrow?" }], [mail, weather], ct)).Name);

        var embeddings = await engine.GetEmbeddings(["a cat", "a kitten"], ct);
        Assert.Equal(2, embeddings.Count);
        // Both embeddings have the same length, whatever that length is.
        Assert.Equal(embeddings[0].Count, embeddings[1].Count);

        const string text = "The parcel left the warehouse on Monday. It will arrive in Berlin on Thursday. The weather was sunny all week.";
        Assert.Contains("Thursday", await engine.SummaryText(text, "On which day does it arrive in Berlin?", ct));
        // An empty question still has to give a summary.
        Assert.False(string.IsNullOrWhiteSpace(await engine.SummaryText(text, "", ct)));

        var classes = new Dictionary<string, string> { ["Sport"] = "football, tennis and matches", ["Cooking"] = "recipes, baking and kitchen" };
        Assert.Equal("Cooking", (await engine.ClassifyText("Bake the bread for forty minutes in a hot oven.", classes, ct)).Class);
        var entities = await engine.ExtractEntitiesFromText("Write to anna.berg@example.com before noon.", new() { ["Email"] = "the e-mail address" }, ct);
        Assert.Equal("anna.berg@example.com", entities["Email"]);

        // With threshold 0.6, indices 0 and 1, the two apples, must form a cluster. Order() makes
        // the order inside a cluster irrelevant.
        var clusters = await engine.CalculateLinesClustersAsync(["red apple", "green apple", "fast car", "racing car"], 0.6, ct);
        Assert.Contains(clusters.Clusters, c => c.Order().SequenceEqual([0, 1]));
        var rows = new List<Dictionary<string, string>>
        {
            new() { ["Item"] = "banana", ["Kind"] = "fruit" },
            new() { ["Item"] = "truck", ["Kind"] = "vehicle" },
            new() { ["Item"] = "apple", ["Kind"] = "fruit" }
        };
        var tableClusters = await engine.CalculateTableClustersAsync(["Item", "Kind"], rows, 0.6, ct);
        // Rows 0 and 2 are the two fruits.
        Assert.Contains(tableClusters.Clusters, c => c.Order().SequenceEqual([0, 2]));

        using var audio = new MemoryStream([1, 2, 3]);
        // Only a non-empty answer is checked for this three-byte stream.
        Assert.False(string.IsNullOrWhiteSpace(await engine.RecognizeAudio(audio, ct)));
    }

    [Fact]
    public async Task Web_operations_find_and_describe_page_elements()
    {
        var engine = Engine;
        var ct = CancellationToken.None;
        var label = Element("l", "label", "/html/body/form/label[1]", "E-mail address", ("for", "mail"));
        var mail = Element("m", "input", "/html/body/form/input[1]", "", ("id", "mail"), ("type", "text"));
        var search = Element("s", "input", "/html/body/form/input[2]", "", ("placeholder", "Search the shop"), ("type", "text"));
        var login = Element("b", "button", "/html/body/form/button[1]", "Log in");
        var help = Element("h", "a", "/html/body/a[1]", "Help and contact", ("href", "/help"));
        HtmlElement[] page = [label, mail, search, login, help];

        // The label's for="mail" ties it to the input that is being described.
        Assert.Contains("mail", (await engine.DescribeHTMLElement(mail, [label, search, login], ct)).ToLowerInvariant());
        // The finders return the Id of the chosen element.
        Assert.Equal("m", await engine.FindInputElement(page, "your email", ct));
        Assert.Equal("b", await engine.FindClickableElement(page, "Sign in", ct));

        var cells = new List<HtmlElement>();
        foreach (var (name, price, row) in new[] { ("Tea", "3 EUR", 1), ("Coffee", "4 EUR", 2), ("Juice", "5 EUR", 3) })
        {
            // Each drink gives two td cells in the same tr, the name first and the price second.
            cells.Add(Element($"n{row}", "td", $"/html/body/table/tr[{row}]/td[1]", name));
            cells.Add(Element($"p{row}", "td", $"/html/body/table/tr[{row}]/td[2]", price));
        }

        // The rows must come back in page order, so row 1 is Coffee.
        var table = await engine.ExtractTableDataAsync(cells, new Dictionary<string, string> { ["Drink"] = "name of the drink", ["Price"] = "the price" }, 3, ct);
        Assert.Equal(3, table.Rows.Count);
        Assert.Equal("Coffee", table.Rows[1]["Drink"]);
        Assert.Equal("4 EUR", table.Rows[1]["Price"]);
    }

    [Fact]
    public async Task Desktop_operations_identify_windows_and_controls()
    {
        var engine = Engine;
        var ct = CancellationToken.None;
        var save = new UiDescription { Name = "Save", ControlType = "Button", TreePath = "0/1" };
        var editor = new UiDescription { Name = "Untitled - Text Editor", ControlType = "Window", TreePath = "0", Children = [new UiDescription { Name = "Document text", ControlType = "Edit", TreePath = "0/0" }, save] };
        var calculator = new UiDescription { Name = "Calculator", ControlType = "Window", TreePath = "1" };

        // IdentifyWindow answers with the index in the list it was given: 1 is the calculator.
        Assert.Equal(1, await engine.IdentifyWindow("the calculator app", [editor, calculator], ct));
        // Within the editor's children, Save is at index 1.
        Assert.Equal(1, await engine.IdentifyControl("the save button", editor.Children, ct));
        // IdentifyControlInWindow answers with the TreePath, here Save's "0/1".
        Assert.Equal("0/1", await engine.IdentifyControlInWindow(editor, new UiDescription { Name = "Save button" }, ct));
    }

    [Fact]
    public void Provider_hands_out_the_engine_of_the_configured_address()
    {
        // With the variable cleared, the configurator hands out no engine.
        Environment.SetEnvironmentVariable(GptEngineConfigurator.ServiceUrlVariable, null);
        Assert.Null(GptEngineConfigurator.Instance.Engine);

        Environment.SetEnvironmentVariable(GptEngineConfigurator.ServiceUrlVariable, service.Url);
        var engine = Assert.IsType<PIXGPTEngine>(GptEngineConfigurator.Instance.Engine);
        // The variable is cleared again straight away, and the engine that was already handed out
        // keeps its Url.
        Environment.SetEnvironmentVariable(GptEngineConfigurator.ServiceUrlVariable, null);

        Assert.Equal(service.Url, engine.Url);
        Assert.True(engine.IsConnectionEstablished().Result);
    }
}
