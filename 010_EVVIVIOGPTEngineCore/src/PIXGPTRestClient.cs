using EVVIVIO.GPT.Engine.Properties;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Text;
using System;
using System.Data;
using System.Linq;
using System.IO;
using EVVIVIO.GPT.Engine.Core.Models.Chat;
using EVVIVIO.GPT.Engine.Core.Models.Functions;

namespace EVVIVIO.GPT.Engine.Core
{
    /// <summary>
    /// Provider for interactions with engine REST service.
    /// </summary>
    public class PIXGPTRestClient
    {
        private HttpClient _httpClient { get; }

        private Uri _serviceUri { get; }

        private Uri _baseControllerUri => new Uri(_serviceUri, _apiPath + "Base/");

        private Uri _textProcessingControllerUri => new Uri(_serviceUri, _apiPath + "TextProcessing/");

        private Uri _webControllerUri => new Uri(_serviceUri, _apiPath + "Web/");

        private Uri _desktopControllerUri => new Uri(_serviceUri, _apiPath + "Desktop/");

        /// <summary>
        /// The trailing slash matters: the relative names used for the requests, like "Request",
        /// are appended to the controller path only because it ends in "/".
        /// </summary>
        private static readonly string _apiPath = "/api/v1/";

        /// <summary>
        /// Constructor of the provider.
        /// </summary>
        /// <param name="url">Base service URL.</param>
        /// <param name="timeoutMS">Maximum request execution time.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public PIXGPTRestClient(string url, int timeoutMS = 100000)
        {
            // Only absolute http or https URLs are accepted; a relative path, or a scheme such as
            // ftp or file, throws before any client is built.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new ArgumentOutOfRangeException(nameof(url), url, Resources.PIXGPTRestClient_ErrorMessage_InvalidURL);

            _serviceUri = uri;
            // One HttpClient lives for the lifetime of this provider and is shared by all calls;
            // its timeout counts for each single send, so with retries a call can take up to five
            // times timeoutMS. With the default that is 5 × 100000 ms = 500 s.
            _httpClient = new HttpClient
            {
                BaseAddress = uri,
                Timeout = TimeSpan.FromMilliseconds(timeoutMS)
            };
        }

        /// <summary>
        /// Sends the request with retries, throws HttpRequestException for any final non-2xx
        /// status, then reads the JSON body into T. Property names match case-insensitively, so
        /// "result" and "Result" both bind.
        /// </summary>
        private async Task<T> GetResponse<T>(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            var response = await GetResponseMessage(request, cancellationToken);

            // This runs after all retries, so the exception carries the status of the last
            // attempt.
            response.EnsureSuccessStatusCode();

            var serializeOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                IgnoreReadOnlyProperties = false,
                IgnoreReadOnlyFields = false
            };

            // A JSON body of literal null gives default(T) here, so reference results can come
            // back null without an exception.
            return await JsonSerializer.DeserializeAsync<T>(await response.Content.ReadAsStreamAsync(cancellationToken), serializeOptions, cancellationToken);
        }

        private async Task<HttpResponseMessage> GetResponseMessage(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            // Only these four status codes count as transient; 503 and 429 are not in the list and
            // are returned on the first reply.
            var retriableErrors = new[] { HttpStatusCode.RequestTimeout, HttpStatusCode.InternalServerError, HttpStatusCode.BadGateway, HttpStatusCode.GatewayTimeout };

            int maximumRequestCount = 5;
            int requestCount = 0;

            HttpResponseMessage response = null;

            // The loop sends at most five times. It stops at the first response whose status is
            // not in the retriable list, so a 404 or 401 comes back at once, while 408, 500, 502
            // and 504 are tried again. After the fifth retriable reply that reply is returned and
            // the caller's status check throws. There is no delay between attempts.
            while (requestCount < maximumRequestCount && (response == null || retriableErrors.Contains(response.StatusCode)))
            {
                // The first attempt sends the caller's request as is; every later attempt sends a
                // fresh clone, because a sent request message can't be reused.
                if (requestCount != 0)
                    request = await CloneHttpRequestMessageAsync(request, cancellationToken);

                // Exceptions from the send, such as a timeout or a network failure, are not caught
                // here, so they end the loop on the first try; only HTTP status codes lead to a
                // retry.
                response = await _httpClient.SendAsync(request, cancellationToken);

                requestCount++;
            }

            return response;
        }

        /// <summary>
        /// Clones the HTTP request message.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<HttpRequestMessage> CloneHttpRequestMessageAsync(HttpRequestMessage req, CancellationToken cancellationToken)
        {
            // The clone is needed because an HttpRequestMessage can't be sent twice; the clone
            // takes method, URI, version, options and headers from the source, and the body is
            // copied whole into memory.
            HttpRequestMessage clone = new(req.Method, req.RequestUri);

            // Copy the request's content (via a MemoryStream) into the cloned object
            var ms = new MemoryStream();
            if (req.Content != null)
            {
                // Reading the source content here needs it to be readable again after a send; the
                // buffered copy then becomes the new request's body, so each later clone reads
                // from the previous clone's in-memory stream.
                await req.Content.CopyToAsync(ms, cancellationToken).ConfigureAwait(false);
                // Rewind after the copy, or the new StreamContent would start at the end and send
                // an empty body.
                ms.Position = 0;
                clone.Content = new StreamContent(ms);

                // Copy the content headers
                foreach (var h in req.Content.Headers)
                    clone.Content.Headers.Add(h.Key, h.Value);
            }


            clone.Version = req.Version;

            // Options are copied by key with an object-typed key, so values keep their original
            // objects rather than copies.
            foreach (KeyValuePair<string, object?> option in req.Options)
                clone.Options.Set(new HttpRequestOptionsKey<object?>(option.Key), option.Value);

            // TryAddWithoutValidation keeps headers as they were on the source even when a value
            // would fail strict header parsing; content headers are handled above, because they
            // live on the content, not the request.
            foreach (KeyValuePair<string, IEnumerable<string>> header in req.Headers)
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

            return clone;
        }

        /// <summary>
        /// Check if connection to the EVVIVIO.GPT engine is established.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> IsConnectionEstablished(CancellationToken cancellationToken)
        {
            // A separate short-lived client with a one-second timeout keeps the probe quick, and
            // it bypasses the retry loop and the long timeout of the main client.
            using var httpClient = new HttpClient();

            httpClient.BaseAddress = _httpClient.BaseAddress;
            httpClient.Timeout = TimeSpan.FromSeconds(1);

            try
            {
                // Any successful status from a GET on the Web controller root counts as connected.
                var response = await httpClient.GetAsync(_webControllerUri, cancellationToken);

                response.EnsureSuccessStatusCode(); // throws if not 200-299

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Completes the text.
        /// </summary>
        /// <param name="prompt">Prompt to the LLM, e.g. texts or images.</param>
        /// <param name="systemContext">Context to the LLM, e.g. the expectations of the resulting messages or some specific role of the LLM.</param>
        /// <param name="options">Key-value pair with specific options of LLM, e.g. "temperature"->0.8f.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the completed text.</returns>
        public async Task<string> Complete(string prompt, string systemContext, Dictionary<string, object> options, CancellationToken cancellationToken = default)
        {
            // An empty image array is passed rather than null, so the image data is always
            // serialized as an array.
            return await Complete(prompt, systemContext, options, [], cancellationToken);
        }

        /// <summary>
        /// Completes the text.
        /// </summary>
        /// <param name="prompt">Prompt to the LLM, e.g. texts or images.</param>
        /// <param name="systemContext">Context to the LLM, e.g. the expectations of the resulting messages or some specific role of the LLM.</param>
        /// <param name="options">Key-value pair with specific options of LLM, e.g. "temperature"->0.8f.</param>
        /// <param name="imageData">Array of bytes of the image to recognize.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the completed text.</returns>
        /// <exception cref="ArgumentException">Thrown, if the message is null or empty.</exception>
        public async Task<string> Complete(string prompt, string systemContext, Dictionary<string, object> options, byte[] imageData, CancellationToken cancellationToken = default)
        {
            // Whitespace-only prompts are rejected here as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(prompt))
                throw new ArgumentException("Messages to LLM can't be null or empty!", nameof(prompt));

            var requestModel = new
            {
                Prompt = prompt,
                SystemContext = systemContext ?? "",
                Options = options,
                ImageData = imageData
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_baseControllerUri, "Request"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var completion = await GetResponse<Dictionary<string, string>>(httpRequest, cancellationToken);

                // The service is expected to answer with a JSON object holding a "Result" key; if
                // that key is missing, KeyNotFoundException is thrown.
                return completion["Result"];
            }
        }

        /// <summary>
        /// Completes the text in chat.
        /// </summary>
        /// <param name="messages">List of the chat messages as an input, sorted by date.</param>
        /// <param name="options">Key-value pairs with specific options of LLM, e.g. "temperature"->0.8f.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the completed text.</returns>
        /// <exception cref="ArgumentException">Thrown, if the list is empty.</exception>
        public async Task<string> CompleteChat(List<ChatMessage> messages, Dictionary<string, object> options, CancellationToken cancellationToken)
        {
            // Only an empty list throws here: for null messages the null-conditional makes the
            // comparison false, so the request is sent with null messages.
            if (messages?.Count == 0)
                throw new ArgumentException("Messages to LLM can't be null or empty!", nameof(messages));

            var requestModel = new
            {
                Messages = messages,
                Options = options
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_baseControllerUri, "ChatRequest"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var completion = await GetResponse<Dictionary<string, string>>(httpRequest, cancellationToken);

                return completion["Result"];
            }
        }

        /// <summary>
        /// Extracts function with argument's values from LLM response.
        /// This method is in beta version. Test it before use in Prod env.
        /// </summary>
        /// <param name="messages">List of the chat messages as an input, sorted by date.</param>
        /// <param name="functions">List of the functions with all their parameters to choose from.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the list of the functions with argument's values to call.</returns>
        public async Task<SelectedFunction> SelectFunction(List<ChatMessage> messages, List<Function> functions, CancellationToken cancellationToken)
        {
            // The property pattern rejects both null and empty lists in one check.
            if (messages is not { Count: > 0 })
                throw new ArgumentOutOfRangeException(nameof(messages), "Messages to LLM can't be null or empty!");

            if (functions is not { Count: > 0 })
                throw new ArgumentOutOfRangeException(nameof(functions), "Functions to LLM can't be null or empty!");

            // These anonymous members serialize with lower-case names, and the model binding on
            // the service side has to accept them.
            var requestModel = new
            {
                messages,
                functions
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_baseControllerUri, "SelectFunction"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var response = await GetResponse<SelectedFunction>(httpRequest, cancellationToken);

                return response;
            }
        }

        /// <summary>
        /// Gets the embeddings of all the strings in the list.
        /// </summary>
        /// <param name="strings">Strings to get embeddings of.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns a list of calculated embeddings.</returns>
        /// <exception cref="ArgumentException">Thrown if the string list is empty or null.</exception>
        public async Task<List<Models.GetEmbeddingsResponseModel>> GetEmbeddings(List<string> strings, CancellationToken cancellationToken = default)
        {
            // The list itself is the request body, sent as a JSON array.
            if (strings == null || strings.Count == 0)
                throw new ArgumentException("List of strings is empty!", nameof(strings));

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_baseControllerUri, "Embeddings"),
                Method = HttpMethod.Post,
                Content = GetStringContent(strings)
            };

            using (httpRequest)
            {
                var embeddings = await GetResponse<List<Models.GetEmbeddingsResponseModel>>(httpRequest, cancellationToken);

                return embeddings;
            }
        }

        /// <summary>
        /// Recognize audio from stream.
        /// </summary>
        /// <param name="audioStream">Stream of the audio to recognize.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> RecognizeAudio(Stream audioStream, CancellationToken cancellationToken = default)
        {
            // The audio stream is sent as it is, with no content type, and can be read only once.
            // If the first reply has a retriable status, the clone must read that same stream
            // again, so for a stream that can't be re-read the retry sends whatever is left.
            var streamContent = new StreamContent(audioStream);

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_baseControllerUri, "RecognizeAudio"),
                Method = HttpMethod.Post,
                Content = streamContent
            };

            using (httpRequest)
            {
                var response = await GetResponse<string>(httpRequest, cancellationToken);

                return response;
            }
        }

        /// <summary>
        /// Gets a summary of the text.
        /// </summary>
        /// <param name="text">Full text that summary will be created from.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns a string with summary.</returns>
        public async Task<string> GetSummary(string text, CancellationToken cancellationToken)
        {
            // The text is serialized as a JSON string literal, so quotes and control characters
            // are escaped.
            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_textProcessingControllerUri, "GetSummary"),
                Method = HttpMethod.Post,
                Content = GetStringContent(text)
            };

            using (httpRequest)
            {
                var response = await GetResponse<string>(httpRequest, cancellationToken);

                return response;
            }
        }

        /// <summary>
        /// Answers the question by text.
        /// </summary>
        /// <param name="text">Full text to find the answer to the question.</param>
        /// <param name="question">Question to find the answer to.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the string with the answer.</returns>
        public async Task<string> AnswerQuestionByText(string text, string question, CancellationToken cancellationToken)
        {
            var requestModel = new
            {
                Text = text,
                Question = question
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_textProcessingControllerUri, "AnswerQuestionByText"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var response = await GetResponse<string>(httpRequest, cancellationToken);

                return response;
            }
        }

        /// <summary>
        /// Classify text into one of the provided classes and extracts emotion.
        /// </summary>
        /// <param name="text">Text to classify.</param>
        /// <param name="classes">The dictionary of the possible classes. Dictionary's key is class name, dictionary's value is class description.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the recognized class and emotion.</returns>
        public async Task<Models.ClassifyTextResponseModel> ClassifyText(string text, Dictionary<string, string> classes, CancellationToken cancellationToken = default)
        {
            var requestModel = new
            {
                Text = text,
                Classes = classes,
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_textProcessingControllerUri, "ClassifyText"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var classifiedTextResult = await GetResponse<Models.ClassifyTextResponseModel>(httpRequest, cancellationToken);

                return classifiedTextResult;
            }
        }

        /// <summary>
        /// Extracts entities from the text.
        /// </summary>
        /// <param name="text">Text to extract entities from.</param>
        /// <param name="entities">The dictionary of the entities describing, the keys are entities names, the values are the prompts that describes what is needed to recognize.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Dictionary containing the entities names as keys and their extracted values as dictionary values.</returns>
        public async Task<Dictionary<string, string>> ExtractEntitiesFromText(string text, Dictionary<string, string> entities, CancellationToken cancellationToken)
        {
            var requestModel = new
            {
                Text = text,
                Emotions = entities
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_textProcessingControllerUri, "ExtractEntitiesFromText"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var recognizedObjects = await GetResponse<Dictionary<string, string>>(httpRequest, cancellationToken);

                return recognizedObjects;
            }
        }

        /// <summary>
        /// Calculates the clusters of the lines using agglomerative clusterisation algorithm.
        /// </summary>
        /// <param name="lines">Enumeration of the strings to calculate the clusters of.</param>
        /// <param name="maxDistance">Maximum Distance between adjacent lines. No clusters will be executed with lesser Distance then this.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the ClusteringResponseModel containing the clusters, silhouette scores and the recommended distance to calculate the clusters of.</returns>
        public async Task<Models.ClusteringResponseModel> CalculateLinesClustersAsync(IEnumerable<string> lines, double maxDistance, CancellationToken cancellationToken)
        {
            // Only null is rejected; an empty sequence is still sent to the service.
            ArgumentNullException.ThrowIfNull(lines);

            var requestModel = new
            {
                lines,
                maxDistance
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_textProcessingControllerUri, "Clusters/Lines"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var linesClustersCalculationResults = await GetResponse<Models.ClusteringResponseModel>(httpRequest, cancellationToken);

                return linesClustersCalculationResults;
            }
        }

        /// <summary>
        /// Calculates the clusters of the table rows using agglomerative clusterisation algorithm.
        /// </summary>
        /// <param name="tableColumnNames">List of names of the table columns.</param>
        /// <param name="tableRows">List of the rows which contains the dictionaries with keys as table columns names and values as table cell values.</param>
        /// <param name="maxDistance">Maximum Distance between adjacent rows. No clusters will be executed with lesser Distance then this.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the ClusteringResponseModel containing the clusters, silhouette scores and the recommended distance to calculate the clusters of.</returns>
        public async Task<Models.ClusteringResponseModel> CalculateTableClustersAsync(List<string> tableColumnNames, List<Dictionary<string, string>> tableRows, double maxDistance, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(tableColumnNames);
            ArgumentNullException.ThrowIfNull(tableRows);

            var requestModel = new
            {
                tableColumnNames,
                tableRows,
                maxDistance
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_textProcessingControllerUri, "Clusters/Table"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var linesClustersCalculationResults = await GetResponse<Models.ClusteringResponseModel>(httpRequest, cancellationToken);

                return linesClustersCalculationResults;
            }
        }

        /// <summary>
        /// Describes the specified DOM element based on its own attributes and other DOM elements in the DOM cluster.
        /// </summary>
        /// <param name="targetElement">The DOM element to get the description of.</param>
        /// <param name="elements">The list of DOM elements to describe the target DOM element with.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the string containing the description for the DOM element.</returns>
        public async Task<string> DescribeHTMLElement(HtmlElement targetElement, HtmlElement[] elements, CancellationToken cancellationToken)
        {
            var requestModel = new
            {
                targetElement,
                elements
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_webControllerUri, "DescribeHTMLElement"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var elementDescription = await GetResponse<string>(httpRequest, cancellationToken);

                return elementDescription;
            }
        }

        /// <summary>
        /// Recognizes the input element from the list of elements by the provided description.
        /// </summary>
        /// <param name="elements">The elements to recognize input element from. Might be the screen elements or the data table rows.</param>
        /// <param name="description">The prompt describing what is needed to recognize (e.g. "User name input").</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the input element</returns>
        public async Task<string> FindInputElement(HtmlElement[] elements, string description, CancellationToken cancellationToken)
        {
            var requestModel = new
            {
                targetElementInnerText = string.Empty,
                elements,
                targetElementDescription = description
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_webControllerUri, "FindInputElement"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var inputElement = await GetResponse<Dictionary<string, string>>(httpRequest, cancellationToken);

                return inputElement["Result"];
            }
        }

        /// <summary>
        /// Recognizes the clickable element from the list of elements by the provided description.
        /// </summary>
        /// <param name="elements">The elements to recognize clickable element from. Might be the screen elements or the data table rows.</param>
        /// <param name="description">The prompt describing what is needed to recognize (e.g. "User name input").</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the clickable element</returns>
        public async Task<string> FindClickableElement(HtmlElement[] elements, string description, CancellationToken cancellationToken)
        {
            var requestModel = new
            {
                targetElementInnerText = string.Empty,
                elements,
                targetElementDescription = description
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_webControllerUri, "FindClickableElement"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var clickableElement = await GetResponse<Dictionary<string, string>>(httpRequest, cancellationToken);

                return clickableElement["Result"];
            }
        }

        /// <summary>
        /// Extracts the table data from the data grid by the provided columns names and rows values.
        /// </summary>
        /// <param name="elements">Elements to extract the table data from. Might be the screen elements or the data table rows.</param>
        /// <param name="columnsDefinition">Definition of table columns as key-value pairs. Key must have name of the table column, value must have the prompt describing this table column (ex. "Rate", "EUR", "How much customer receives"). Prompts might have HTML markup as it can help LLM to understand.</param>
        /// <param name="minExpectedItems">Minimum count of the table rows expected to be extracted from the data grid. If not enough rows is found, the result will not be returned.</param>
        /// <param name="cancellationToken">The token to cancel the operation with.</param>
        /// <returns>Returns the table data as a data table with one string column per extracted key.</returns>
        public async Task<DataTable> ExtractTableDataAsync(IList<HtmlElement> elements, IDictionary<string, string> columnsDefinition, int minExpectedItems, CancellationToken cancellationToken)
        {
            var requestModel = new
            {
                elements,
                columnsDefinition,
                minExpectedItems
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_webControllerUri, "ExtractTableData"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                // Each row is a dictionary of column name to value; rows keep the order the
                // service returns them in.
                var extractedTable = await GetResponse<List<Dictionary<string, string>>>(httpRequest, cancellationToken);

                DataTable dataTable = new();

                // An empty result gives a DataTable with no columns and no rows.
                if (extractedTable.Count > 0)
                {
                    // Columns come only from the first row's keys. A later row with a key the
                    // first row lacks makes the DataRow indexer throw, and keys missing from a row
                    // leave DBNull in that cell.
                    foreach (string key in extractedTable[0].Keys)
                        dataTable.Columns.Add(key, typeof(string));

                    foreach (var row in extractedTable)
                    {
                        DataRow dataRow = dataTable.NewRow();

                        foreach (var item in row)
                            dataRow[item.Key] = item.Value;

                        dataTable.Rows.Add(dataRow);
                    }
                }

                return dataTable;
            }
        }

        /// <summary>
        /// Identifies the window from list of UI desktop windows by the provided user instruction.
        /// </summary>
        /// <param name="userInstruction">User instruction used to identify the window. Valid values are any user instructions (e.g. "Microsoft Edge browser window", "Chrome browser window having the home page opened", etc.). Should be not null or empty.</param>
        /// <param name="windows">List of UI desktop windows to identify the window from. Should be not null and have at least one item.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Index of the identified window or -1 if no window was identified.</returns>
        public async Task<int> IdentifyWindow(string userInstruction, IList<Models.Desktop.UiDescription> windows, CancellationToken cancellationToken)
        {
            // Neither argument is checked here, unlike IdentifyControl; null or empty input goes
            // to the service as is.
            var requestModel = new
            {
                userInstruction,
                windows
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_desktopControllerUri, "IdentifyWindow"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                // The body must be a bare JSON integer; the doc comment says -1 means no window
                // matched.
                var identifiedWindowIndex = await GetResponse<int>(httpRequest, cancellationToken);

                return identifiedWindowIndex;
            }
        }

        /// <summary>
        /// Identifies the control from the list of UI controls by the provided user instruction.
        /// </summary>
        /// <param name="userInstruction">User instruction used to identify the control. Valid values are any user instructions (e.g. "Microsoft Edge browser window", "Chrome browser window having the home page opened", etc.). Should be not null or empty.</param>
        /// <param name="controls">List of UI controls to identify the control from. Should be not null and have at least one item.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Index of the identified control or -1 if no control was identified.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public async Task<int> IdentifyControl(string userInstruction, IList<Models.Desktop.UiDescription> controls, CancellationToken cancellationToken)
        {
            // Whitespace-only instructions throw, but an empty controls list is still sent.
            ArgumentException.ThrowIfNullOrWhiteSpace(userInstruction);
            ArgumentNullException.ThrowIfNull(controls);

            var requestModel = new
            {
                userInstruction,
                controls
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_desktopControllerUri, "IdentifyControl"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                var identifiedControlTreePath = await GetResponse<int>(httpRequest, cancellationToken);

                return identifiedControlTreePath;
            }
        }

        /// <summary>
        /// Identifies the control in the window by the provided user instruction.
        /// </summary>
        /// <param name="window">Window to identify the control in. Should be not null.</param>
        /// <param name="control">Control to identify the control in the window. Should be not null.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Tree path of the identified control or null if no control was identified.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<string> IdentifyControlInWindow(Models.Desktop.UiDescription window, Models.Desktop.UiDescription control, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(window);
            ArgumentNullException.ThrowIfNull(control);

            var requestModel = new
            {
                window,
                control
            };

            var httpRequest = new HttpRequestMessage
            {
                RequestUri = new Uri(_desktopControllerUri, "IdentifyControlInWindow"),
                Method = HttpMethod.Post,
                Content = GetStringContent(requestModel)
            };

            using (httpRequest)
            {
                // A JSON null body comes back as null, which is how "no control found" reaches the
                // caller.
                var identifiedUiItemTreePath = await GetResponse<string>(httpRequest, cancellationToken);

                return identifiedUiItemTreePath;
            }
        }

        private static StringContent GetStringContent<TValue>(TValue value)
        {
            // Serialized with default options, so C# property names are kept as they are;
            // anonymous members written in lower case go out in lower case.
            return new StringContent(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");
        }
    }
}
