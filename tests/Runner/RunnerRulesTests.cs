using Microsoft.Extensions.DependencyInjection;
using Runner;
using Runner.Core.Migrations;
using Runner.Core.Migrations.ContactParameters;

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

        var parameters = (IContactMigrationParameters)await migrator.LoadAsync(file);
        await migrator.ApplyMigrationsAsync(parameters);

        var types = parameters.Content["Collections"]![0]!["ScriptParameters"]!.AsArray()
            .Select(p => p!["Parameter"]!["TypeString"]!.GetValue<string>());
        Assert.Equal(["Evvivio.Common.FilePath", "Evvivio.Common.DirectoryPath", "System.Int32"], types);
        await Assert.ThrowsAsync<NotSupportedException>(async () => await migrator.LoadAsync(Path.ChangeExtension(file, ".txt")));
    }
}
