// Stand-in of the GPT service (the vendor's service can't be had here), for local runs and tests.
// It serves the routes that PIXGPTRestClient calls, on 127.0.0.1 only.
using Microsoft.AspNetCore.Mvc;

namespace GptService
{
    public static class GptServiceStandIn
    {
        /// <summary>
        /// Builds the stand-in bound to the given URL, e.g. "http://127.0.0.1:0" for a free port.
        /// Start it with StartAsync; app.Urls then holds the bound address.
        /// </summary>
        public static WebApplication Create(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
                throw new ArgumentException("The GPT stand-in binds only to http://127.0.0.1:PORT.", nameof(url));

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // The client reads "Result" as a case-sensitive dictionary key: keep names as written.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();

            // Loads the model now, so that the first real request is not slow.
            Embedder.Encode(["ready"]);

            var api = app.MapGroup("/api/v1");
            api.MapGet("/Web/", () => Results.Ok());

            api.MapPost("/Base/Request", BaseHandlers.Complete);
            api.MapPost("/Base/ChatRequest", BaseHandlers.CompleteChat);
            api.MapPost("/Base/SelectFunction", BaseHandlers.SelectFunction);
            api.MapPost("/Base/Embeddings", ([FromBody] List<string?> strings) => BaseHandlers.Embeddings(strings));
            api.MapPost("/Base/RecognizeAudio", BaseHandlers.RecognizeAudio);

            api.MapPost("/TextProcessing/GetSummary", ([FromBody] string? text) => TextHandlers.GetSummary(text));
            api.MapPost("/TextProcessing/AnswerQuestionByText", TextHandlers.AnswerQuestionByText);
            api.MapPost("/TextProcessing/ClassifyText", TextHandlers.ClassifyText);
            api.MapPost("/TextProcessing/ExtractEntitiesFromText", TextHandlers.ExtractEntities);
            api.MapPost("/TextProcessing/Clusters/Lines", TextHandlers.ClusterLines);
            api.MapPost("/TextProcessing/Clusters/Table", TextHandlers.ClusterTable);

            api.MapPost("/Web/DescribeHTMLElement", WebHandlers.DescribeHtmlElement);
            api.MapPost("/Web/FindInputElement", WebHandlers.FindInputElement);
            api.MapPost("/Web/FindClickableElement", WebHandlers.FindClickableElement);
            api.MapPost("/Web/ExtractTableData", WebHandlers.ExtractTableData);

            api.MapPost("/Desktop/IdentifyWindow", DesktopHandlers.IdentifyWindow);
            api.MapPost("/Desktop/IdentifyControl", DesktopHandlers.IdentifyControl);
            api.MapPost("/Desktop/IdentifyControlInWindow", DesktopHandlers.IdentifyControlInWindow);
            return app;
        }
    }

    public static class Program
    {
        /// <summary>Runs the stand-in at --urls URL (default http://127.0.0.1:0) until stopped.</summary>
        public static async Task Main(string[] args)
        {
            var at = Array.IndexOf(args, "--urls");
            var url = at >= 0 && at + 1 < args.Length ? args[at + 1]
                : args.FirstOrDefault(a => a.StartsWith("--urls="))?["--urls=".Length..] ?? "http://127.0.0.1:0";

            var app = GptServiceStandIn.Create(url);
            await app.StartAsync();
            Console.WriteLine($"Listening on {app.Urls.First()}");
            await app.WaitForShutdownAsync();
        }
    }
}
