/*
 * PIXGPTEngine implements ISmartEngine by forwarding each call to one PIXGPTRestClient, created in
 * the constructor from the service address and request timeout and shared by every call. Most
 * methods pass their arguments and cancellation token straight through. The rest reshape them:
 * CompleteQuery folds the typed options into one dictionary, the single-text GetEmbeddings goes
 * through the list version, and SummaryText picks one of two calls. The classification and
 * clustering answers are copied into the suite's own result types.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Embeddings.Models;
using EVVIVIO.GPT.Engine.Core;
using EVVIVIO.GPT.Engine.Core.Models.Chat;
using EVVIVIO.GPT.Engine.Core.Models.Desktop;
using EVVIVIO.GPT.Engine.Core.Models.Functions;
using GPT.Core;
using GPT.Core.Models;

namespace EVVIVIO.GPT.Engine
{
    /// <summary>
    /// The engine of the GPT service: every operation of <see cref="PIXGPTRestClient"/>, with the
    /// service's answers turned into the suite's own models where they differ.
    /// </summary>
    public sealed class PIXGPTEngine : ISmartEngine
    {
        private readonly PIXGPTRestClient _client;

        /// <param name="url">The address of the GPT service.</param>
        /// <param name="timeoutMS">The longest time one request may take.</param>
        public PIXGPTEngine(string url, int timeoutMS = 100000)
        {
            Url = url;
            _client = new PIXGPTRestClient(url, timeoutMS);
        }

        public string Url { get; }

        public Task<bool> IsConnectionEstablished(CancellationToken cancellationToken = default)
            => _client.IsConnectionEstablished(cancellationToken);

        /// <summary>
        /// Sends the query with the options the service knows (temperature, top_p, max_tokens)
        /// and every entry of <see cref="GPTQueryOptions.ExternalData"/>.
        /// </summary>
        public Task<string> CompleteQuery(string query, GPTQueryOptions options, string systemContext = null, CancellationToken cancellationToken = default)
        {
            // ExternalData is copied into a new dictionary, so the keys set below never change the
            // caller's dictionary. A null ExternalData starts from an empty one.
            var values = new Dictionary<string, object>(options.ExternalData ?? new Dictionary<string, object>());
            // Typed options are written after the copy, so they override ExternalData entries with
            // the same key. For example, ExternalData {"temperature": 0.2, "seed": 1} with
            // Temperature 0.7 sends temperature 0.7 and seed 1. An option left null adds nothing.
            if (options.Temperature is float temperature)
                values["temperature"] = temperature;
            if (options.TopP is float topP)
                values["top_p"] = topP;
            if (options.MaxTokens is int maxTokens)
                values["max_tokens"] = maxTokens;

            // A null system context is sent as an empty string and null image data as an empty
            // collection, so the client never gets null for either.
            return _client.Complete(query, systemContext ?? string.Empty, values, options.ImageData ?? [], cancellationToken);
        }

        public Task<string> CompleteChat(List<ChatMessage> messages, Dictionary<string, object> options, CancellationToken cancellationToken = default)
            => _client.CompleteChat(messages, options, cancellationToken);

        public Task<SelectedFunction> SelectFunction(List<ChatMessage> messages, List<Function> functions, CancellationToken cancellationToken = default)
            => _client.SelectFunction(messages, functions, cancellationToken);

        public async Task<VectorEmbeddings> GetEmbeddings(string text, CancellationToken cancellationToken = default)
            => (await GetEmbeddings([text], cancellationToken)).Single();

        public async Task<List<VectorEmbeddings>> GetEmbeddings(List<string> list, CancellationToken cancellationToken = default)
        {
            var answer = await _client.GetEmbeddings(list, cancellationToken);
            // Wraps each returned vector in VectorEmbeddings and keeps the order of the answer.
            return answer.Select(a => new VectorEmbeddings(a.Embeddings)).ToList();
        }

        public Task<string> RecognizeAudio(Stream audioStream, CancellationToken cancellationToken = default)
            => _client.RecognizeAudio(audioStream, cancellationToken);

        /// <summary>A summary of the text, or, when questions are given, the answer to them taken from the text.</summary>
        public Task<string> SummaryText(string text, string questions, CancellationToken cancellationToken = default)
            => string.IsNullOrWhiteSpace(questions)
                ? _client.GetSummary(text, cancellationToken)
                : _client.AnswerQuestionByText(text, questions, cancellationToken);

        public async Task<ClassificationResult> ClassifyText(string text, Dictionary<string, string> classes, CancellationToken cancellationToken = default)
        {
            var answer = await _client.ClassifyText(text, classes, cancellationToken);
            // Copies only Class and Accuracy into the suite's result.
            return new ClassificationResult { Class = answer.Class, Accuracy = answer.Accuracy };
        }

        public Task<Dictionary<string, string>> ExtractEntitiesFromText(string text, Dictionary<string, string> entitites, CancellationToken cancellationToken = default)
            => _client.ExtractEntitiesFromText(text, entitites, cancellationToken);

        public async Task<ClusteringResult> CalculateLinesClustersAsync(IEnumerable<string> lines, double maxDistance, CancellationToken cancellationToken = default)
            => ToClusteringResult(await _client.CalculateLinesClustersAsync(lines, maxDistance, cancellationToken));

        public async Task<ClusteringResult> CalculateTableClustersAsync(List<string> tableColumnNames, List<Dictionary<string, string>> tableRows, double maxDistance, CancellationToken cancellationToken = default)
            => ToClusteringResult(await _client.CalculateTableClustersAsync(tableColumnNames, tableRows, maxDistance, cancellationToken));

        public Task<string> DescribeHTMLElement(HtmlElement targetElement, HtmlElement[] elements, CancellationToken cancellationToken = default)
            => _client.DescribeHTMLElement(targetElement, elements, cancellationToken);

        /// <summary>The <see cref="HtmlElement.Id"/> of the input field that fits the description; empty when none does.</summary>
        public Task<string> FindInputElement(HtmlElement[] elements, string description, CancellationToken cancellationToken = default)
            => _client.FindInputElement(elements, description, cancellationToken);

        /// <summary>The <see cref="HtmlElement.Id"/> of the clickable element that fits the description; empty when none does.</summary>
        public Task<string> FindClickableElement(HtmlElement[] elements, string description, CancellationToken cancellationToken = default)
            => _client.FindClickableElement(elements, description, cancellationToken);

        public Task<DataTable> ExtractTableDataAsync(IList<HtmlElement> elements, IDictionary<string, string> columnsDefinition, int minExpectedItems, CancellationToken cancellationToken = default)
            => _client.ExtractTableDataAsync(elements, columnsDefinition, minExpectedItems, cancellationToken);

        public Task<int> IdentifyWindow(string userInstruction, IList<UiDescription> windows, CancellationToken cancellationToken = default)
            => _client.IdentifyWindow(userInstruction, windows, cancellationToken);

        public Task<int> IdentifyControl(string userInstruction, IList<UiDescription> controls, CancellationToken cancellationToken = default)
            => _client.IdentifyControl(userInstruction, controls, cancellationToken);

        public Task<string> IdentifyControlInWindow(UiDescription window, UiDescription control, CancellationToken cancellationToken = default)
            => _client.IdentifyControlInWindow(window, control, cancellationToken);

        /// <summary>
        /// A null Clusters or SelectedColumns becomes an empty collection, so callers of both
        /// clustering methods never see null there.
        /// </summary>
        private static ClusteringResult ToClusteringResult(Core.Models.ClusteringResponseModel answer) => new()
        {
            Clusters = answer.Clusters ?? [],
            SelectedColumns = answer.SelectedColumns ?? []
        };
    }
}
