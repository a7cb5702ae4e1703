/*
 * Tests the REST client against a local ASP.NET Core server that plays back a scripted list of
 * replies and records each request's path. ServerAsync binds port 0 so that a free port is picked,
 * and the client reads the real address back from app.Urls after start. Each test disposes its
 * server when done.
 */
using System.Text.Json;
using EVVIVIO.GPT.Engine.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Tests.GPT;

public class RestClientTests
{
    /// <summary>A server that answers each request with the next of the given replies.</summary>
    private static async Task<(WebApplication App, List<string> Paths)> ServerAsync(params (int Status, string ContentType, string Body)[] replies)
    {
        var app = WebApplication.CreateBuilder().Build();
        app.Urls.Add("http://127.0.0.1:0");
        var paths = new List<string>();
        app.Run(async context =>
        {
            // The reply is chosen by how many requests have come in so far, clamped to the last
            // one. With a single reply, every request gets that reply.
            var reply = replies[Math.Min(paths.Count, replies.Length - 1)];
            paths.Add(context.Request.Path);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            await context.Response.WriteAsync(reply.Body);
        });
        await app.StartAsync();
        return (app, paths);
    }

    [Fact]
    public async Task Transient_errors_are_retried_and_others_are_not()
    {
        // After four failures (500, 502, 504 and 408), the fifth request gets the JSON result.
        var (app, paths) = await ServerAsync((500, "text/plain", ""), (502, "text/plain", ""), (504, "text/plain", ""), (408, "text/plain", ""), (200, "application/json", "{\"Result\":\"done\"}"));
        await using (app)
        {
            Assert.Equal("done", await new PIXGPTRestClient(app.Urls.First()).Complete("p", "", null, CancellationToken.None));
            // All five attempts go to the same path, so retries resend the same request.
            Assert.Equal(5, paths.Count);
            Assert.All(paths, p => Assert.Equal("/api/v1/Base/Request", p));
        }

        (app, paths) = await ServerAsync((404, "text/plain", ""));
        await using (app)
        {
            // A 404 is not retried: it throws after a single request.
            await Assert.ThrowsAsync<HttpRequestException>(() => new PIXGPTRestClient(app.Urls.First()).Complete("p", "", null, CancellationToken.None));
            Assert.Single(paths);
        }
    }

    [Fact]
    public async Task Answers_must_carry_the_Result_key_and_strings_as_JSON()
    {
        // The replies come in order: a lowercase "result" key, then a JSON string, then the same
        // text unquoted.
        var (app, _) = await ServerAsync((200, "application/json", "{\"result\":\"x\"}"), (200, "application/json", "\"a summary\""), (200, "text/plain", "a summary"));
        await using (app)
        {
            var client = new PIXGPTRestClient(app.Urls.First());
            // The key lookup is case-sensitive, so "result" does not satisfy "Result".
            await Assert.ThrowsAsync<KeyNotFoundException>(() => client.Complete("p", "", null, CancellationToken.None));
            Assert.Equal("a summary", await client.GetSummary("text", CancellationToken.None));
            // The text without quotes is not JSON, so parsing it throws a JsonException or a
            // subclass of it.
            await Assert.ThrowsAnyAsync<JsonException>(() => client.GetSummary("text", CancellationToken.None));
        }
    }

    [Fact]
    public async Task Connection_check_fails_when_no_service_answers_and_bad_addresses_are_refused()
    {
        var (app, _) = await ServerAsync((200, "text/plain", ""));
        var url = app.Urls.First();
        var client = new PIXGPTRestClient(url);
        Assert.True(await client.IsConnectionEstablished(CancellationToken.None));
        await app.DisposeAsync();

        // Once the server is disposed, nothing answers at that address, and the check returns
        // false instead of throwing.
        Assert.False(await client.IsConnectionEstablished(CancellationToken.None));
        // A non-HTTP scheme is refused in the constructor.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PIXGPTRestClient("ftp://127.0.0.1/"));
    }
}
