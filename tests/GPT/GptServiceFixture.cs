using Microsoft.AspNetCore.Builder;

using GptService;

namespace Tests.GPT;

/// <summary>The GPT service's stand-in on a free local port, shared by the GPT tests.</summary>
public sealed class GptServiceFixture : IAsyncLifetime
{
    private WebApplication? _app;

    public string Url { get; private set; } = "";

    public async Task InitializeAsync()
    {
        _app = GptServiceStandIn.Create("http://127.0.0.1:0");
        await _app.StartAsync();
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();
}

[CollectionDefinition("GPT service")]
public class GptServiceCollection : ICollectionFixture<GptServiceFixture>
{
}
