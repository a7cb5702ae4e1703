// Stand-in of the GPT service (the vendor's service can't be had here), for local runs and tests.
// The Base controller: completion and chat (no text generation here), function choice,
// embeddings and speech (no recognition here).
using EVVIVIO.GPT.Engine.Core.Models;
using EVVIVIO.GPT.Engine.Core.Models.Chat;
using EVVIVIO.GPT.Engine.Core.Models.Functions;

namespace GptService
{
    internal record CompleteRequest(string? Prompt);

    internal record ChatRequest(List<ChatMessage>? Messages);

    internal record SelectFunctionRequest(List<ChatMessage>? Messages, List<Function>? Functions);

    internal static class BaseHandlers
    {
        private const string NoGeneration = "The GPT stand-in cannot generate text.";

        public static IResult Complete(CompleteRequest request)
            => Result($"{NoGeneration} Prompt: {Embedder.Sentences(request.Prompt).FirstOrDefault() ?? ""}");

        public static IResult CompleteChat(ChatRequest request)
        {
            var last = request.Messages?.LastOrDefault(m => m.Role == "user") ?? request.Messages?.LastOrDefault();
            return Result($"{NoGeneration} Last message: {Embedder.Sentences(last?.Content).FirstOrDefault() ?? ""}");
        }

        /// <summary>The function closest to the last message; arguments found by pattern only.</summary>
        public static IResult SelectFunction(SelectFunctionRequest request)
        {
            var text = request.Messages?.LastOrDefault()?.Content ?? "";
            var functions = request.Functions ?? [];
            var (best, _) = Embedder.Best(text, functions.Select(f => $"{f.Name}: {f.Description}").ToList());
            if (best < 0)
                return Results.Json(new SelectedFunction());

            var function = functions[best];
            var selected = new SelectedFunction { Name = function.Name };
            foreach (var parameter in function.Parameters ?? [])
                if (TextHandlers.ByPattern(text, $"{parameter.Name} {parameter.Description}") is { Length: > 0 } value)
                    selected.Arguments[parameter.Name] = value;
            return Results.Json(selected);
        }

        public static IResult Embeddings(List<string?> strings)
        {
            var vectors = Embedder.Encode(strings);
            return Results.Json(strings.Select((s, i) => new GetEmbeddingsResponseModel
            {
                Text = s ?? "",
                Embeddings = vectors[i].Select(x => (double)x).ToList()
            }).ToList());
        }

        public static async Task<IResult> RecognizeAudio(HttpRequest request)
        {
            using var audio = new MemoryStream();
            await request.Body.CopyToAsync(audio);
            return Results.Json($"The GPT stand-in does not recognise speech; it received {audio.Length} bytes of audio.");
        }

        /// <summary>The {"Result": text} answer; the key must be exactly "Result".</summary>
        public static IResult Result(string text) => Results.Json(new Dictionary<string, string> { ["Result"] = text });
    }
}
