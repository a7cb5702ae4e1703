/*
 * Tests for the Runner's rules. Contact parameters from an older runner are loaded from JSON and
 * migrated in place. A project's script parameters are read, their defaults evaluated, saved into
 * a contact folder and read back as JSON for the robot, always in that order. Chat text is parsed
 * into commands per contact type, and a message box closes with its button's result. Each test
 * builds its own service provider from ConfigureServices, and the Project helper writes a
 * throwaway one-script project.
 */
using BR.Enums;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Runner;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Runner;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Localization;
using Runner.Core.Migrations;
using Runner.Core.Migrations.ContactParameters;
using Runner.Core.Models.ChatCommands;
using Runner.Core.Models.ChatCommands.ActionCommand;
using Runner.Core.Models.ChatCommands.TalkingCommands;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;

namespace Tests.Runner;

/// <summary>The rules under the Runner's jobs.</summary>
public class RunnerRulesTests
{
    [Fact]
    public async Task Contact_parameters_of_an_older_runner_get_the_current_path_type_names_and_others_stay()
    {
        var services = new ServiceCollection();
        services.ConfigureServices();
        using var provider = services.BuildServiceProvider();
        var migrator = provider.GetRequiredService<IContactMigrator>();
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "parameters.json");
        File.WriteAllText(file, """
            {"Collections":[{"ScriptParameters":[
              {"Parameter":{"Name":"input","TypeString":"BR.Core.FilePath"}},
              {"Parameter":{"Name":"folder","TypeString":"BR.Core.DirectoryPath"}},
              {"Parameter":{"Name":"count","TypeString":"System.Int32"}}]}]}
            """);

        // ApplyMigrationsAsync changes this same object's Content, so the types below are read
        // from it rather than from a second load.
        var parameters = (IContactMigrationParameters)await migrator.LoadAsync(file);
        await migrator.ApplyMigrationsAsync(parameters);

        // The path follows the JSON nesting written above: Collections, then ScriptParameters,
        // then Parameter, then TypeString.
        var types = parameters.Content["Collections"]![0]!["ScriptParameters"]!.AsArray()
            .Select(p => p!["Parameter"]!["TypeString"]!.GetValue<string>());
        // Only the two path types are renamed; System.Int32 passes through unchanged.
        Assert.Equal(["Evvivio.Common.FilePath", "Evvivio.Common.DirectoryPath", "System.Int32"], types);
        // This path differs only by extension and was never written; loading it must throw
        // NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(async () => await migrator.LoadAsync(Path.ChangeExtension(file, ".txt")));
    }

    private static IParameterService ParameterService(ServiceProvider provider) => provider.GetRequiredService<IParameterService>();

    /// <summary>A one-script project whose script declares <paramref name="parameters"/> (JSON objects).</summary>
    private static string Project(string parameters)
    {
        // A fresh temp folder per call keeps each project's files apart, including across the loop
        // in the invalid-default test.
        var folder = Directory.CreateTempSubdirectory("runner-parameters-").FullName;
        // The $$ raw string makes {{parameters}} the interpolation and keeps single braces as
        // JSON, so the caller's objects become the Parameters array.
        File.WriteAllText(Path.Combine(folder, "Main.pix"), $$"""{ "Namespaces": [], "Parameters": [ {{parameters}} ], "Steps": [] }""");
        File.WriteAllText(Path.Combine(folder, "Check.pixproj"), """{ "Name": "Check", "FormatVersion": 1, "Files": [ { "Path": "Main.pix", "IsMain": true } ] }""");
        return Path.Combine(folder, "Check.pixproj");
    }

    [Fact]
    public async Task Parameter_defaults_are_evaluated_kept_per_contact_and_passed_to_the_robot_as_json_of_their_types()
    {
        var services = new ServiceCollection();
        services.ConfigureServices();
        using var provider = services.BuildServiceProvider();
        var parameterService = ParameterService(provider);
        // Eight parameters are declared here; the expected names show the Output "result" and the
        // default-less Object "table" dropped, leaving six.
        var project = Project("""
            { "Name": "text", "Type": "System.String", "DefaultValueExpression": "\"a \\\"b\\\"\"", "RunnerType": "INPUT" },
            { "Name": "folder", "Type": "System.String", "DefaultValueExpression": "@\"C:\\out\"", "RunnerType": "INPUT" },
            { "Name": "input", "Type": "Evvivio.Common.FilePath", "DefaultValueExpression": "@\"C:\\in\"", "RunnerType": "INPUT" },
            { "Name": "when", "Type": "System.DateTime", "DefaultValueExpression": "new DateTime(2026, 12, 24, 10, 30, 0)", "RunnerType": "INPUT" },
            { "Name": "flag", "Type": "System.Boolean", "DefaultValueExpression": "true", "RunnerType": "INPUT" },
            { "Name": "count", "Type": "System.Int32", "DefaultValueExpression": "5", "RunnerType": "INPUT" },
            { "Name": "result", "Type": "System.String", "RunnerType": "Output" },
            { "Name": "table", "Type": "System.Object", "RunnerType": "INPUT" }
            """);

        var parameters = await parameterService.ReadParametrsFromProjectAsync(project);

        Assert.False(parameters.HasError);
        Assert.Equal(["text", "folder", "input", "when", "flag", "count"], parameters.ScriptParameters.Select(p => p.Name));
        var when = parameters.ScriptParameters[3];
        // A DateTime default is split in two. Value holds the date at midnight in round-trip form,
        // and SubValue holds the time, for example 10:30:00 from new DateTime(2026, 12, 24, 10,
        // 30, 0).
        Assert.Equal(("2026-12-24T00:00:00.0000000", "10:30:00"), (when.Value, when.SubValue));
        Assert.True(parameters.ScriptParameters[4].Flags.HasFlag(ScriptParameterType.Boolean));

        var contactFolder = Directory.CreateTempSubdirectory("runner-contact-").FullName;
        await parameterService.SaveParametersAsync(contactFolder, parameters);
        // The robot's JSON is built from what was saved in the contact folder, not from the list
        // in memory.
        var json = JObject.Parse(await parameterService.GetParameterStringForRobotAsync(contactFolder));
        // The default's C# escapes are evaluated, so the expression "a \"b\"" gives a "b".
        Assert.Equal("a \"b\"", (string?)json["text"]);
        Assert.Equal("C:\\out", (string?)json["folder"]);
        // A FilePath comes out with forward slashes (C:\in becomes C:/in), while the plain string
        // "folder" keeps its backslash.
        Assert.Equal("C:/in", (string?)json["input"]);
        Assert.Equal(new DateTime(2026, 12, 24, 10, 30, 0), (DateTime)json["when"]!);
        Assert.Equal(5, (int)json["count"]!);
        // Six keys: the five checked above plus "flag".
        Assert.Equal(6, json.Count);
    }

    [Fact]
    public async Task A_default_that_is_not_of_its_type_or_does_not_evaluate_marks_the_parameters_invalid()
    {
        var services = new ServiceCollection();
        services.ConfigureServices();
        using var provider = services.BuildServiceProvider();
        var parameterService = ParameterService(provider);

        // The three cases are "five", which is no Int32; the string "tomorrow" given for a
        // DateTime; and "a" +, which is an incomplete expression.
        foreach (var parameter in new[]
                 {
                     """{ "Name": "count", "Type": "System.Int32", "DefaultValueExpression": "five" }""",
                     """{ "Name": "when", "Type": "System.DateTime", "DefaultValueExpression": "\"tomorrow\"" }""",
                     """{ "Name": "text", "Type": "System.String", "DefaultValueExpression": "\"a\" +" }"""
                 })
        {
            var parameters = await parameterService.ReadParametrsFromProjectAsync(Project(parameter));
            // The parameter's JSON is the assertion message, so a failure names its case.
            Assert.True(parameters.HasError, parameter);
            Assert.Equal(Resources.ParameterWindow_InvalidParameterMessage, parameters.ErrorMessage);
        }
    }

    [Fact]
    public void Chat_text_is_a_command_only_for_its_contact_type_action_commands_need_the_runners_name_and_words_match_whole()
    {
        var service = new CommandExecutionService();
        // The commands are created before any message is analysed.
        service.CreateServiceCommands(null!);
        var task = new LocalTaskContact();
        var runner = new RunnerContact();
        // Returns the parsed command, or null when TryAnalyzeMessage reports false; the sender is
        // always a user.
        IChatCommand? Parse(string text, IContact contact) => service.TryAnalyzeMessage(text, MessageSenderType.User, contact, out var command) ? command : null;

        Assert.IsType<StartTaskCommand>(Parse("Evvivio runner, start", task));
        // The "evvivio runner" prefix matches in any case, and words after the command are
        // allowed.
        Assert.IsType<StopTaskCommand>(Parse("EVVIVIO RUNNER stop it", task));
        Assert.Null(Parse("start", task));
        // "restart" is not taken for "start", because command words match whole.
        Assert.Null(Parse("evvivio runner restart", task));
        // The same text to a runner contact gives no command, since start and stop belong to the
        // task contact.
        Assert.Null(Parse("evvivio runner start", runner));
        Assert.IsType<SayHelloCommand>(Parse("Hello there", runner));
        // The greeting that the runner contact answers is no command for the task contact.
        Assert.Null(Parse("hello", task));
    }

    /// <summary>
    /// Builds the base box with a title, a text and Yes/No buttons.
    /// </summary>
    private sealed class QuestionBox() : global::Runner.Core.MessageBox.MessageBox("Question", "Go on?", global::Runner.Core.MessageBox.MessageBoxButtons.YesNo);

    [Fact]
    public void A_message_box_closes_with_the_result_of_the_pressed_button()
    {
        var box = new QuestionBox();
        // Closing with No must leave No as the box's DialogResult.
        box.CloseCommand.Execute(global::Runner.Core.Util.DialogResult.No).Subscribe();
        Assert.Equal(global::Runner.Core.Util.DialogResult.No, box.DialogResult);
    }
}
