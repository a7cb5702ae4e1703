// Stand-in of the GPT service (the vendor's service can't be had here), for local runs and tests.
// The TextProcessing controller: summary, question answering, classification, entities and
// clustering, all from MiniLM similarity, a few patterns and plain agglomerative clustering.
using System.Globalization;
using System.Text.RegularExpressions;
using EVVIVIO.GPT.Engine.Core.Models;

namespace GptService
{
    internal record AnswerRequest(string? Text, string? Question);

    internal record ClassifyRequest(string? Text, Dictionary<string, string?>? Classes);

    /// <summary>The client sends the entity map under "Emotions".</summary>
    internal record EntitiesRequest(string? Text, Dictionary<string, string?>? Emotions);

    internal record LinesRequest(List<string?>? Lines, double MaxDistance);

    internal record TableRequest(List<string>? TableColumnNames, List<Dictionary<string, string?>>? TableRows, double MaxDistance);

    internal static class TextHandlers
    {
        private const RegexOptions I = RegexOptions.IgnoreCase;
        private const string Months = "(?:jan|feb|mar|apr|may|jun|jul|aug|sep|oct|nov|dec)[a-z]*\\.?";

        private static readonly (string Emotion, Regex Words)[] EmotionWords =
        [
            ("anger", new(@"\b(angry|furious|outraged|annoyed|unacceptable|hate|terrible|worst)\b", I)),
            ("joy", new(@"\b(happy|glad|great|thanks?|love|excellent|wonderful|delighted|pleased)\b", I)),
            ("sadness", new(@"\b(sad|unhappy|disappointed|sorry|unfortunately|upset)\b", I)),
            ("fear", new(@"\b(afraid|scared|worried|anxious|nervous|fear)\b", I)),
            ("surprise", new(@"\b(surprised|amazing|unexpected|wow|shocked)\b", I)),
        ];

        /// <summary>Which entity descriptions call for which value pattern.</summary>
        private static readonly (Regex Kind, Regex Value)[] Patterns =
        [
            (new(@"mail", I), new(@"[\w.+-]+@[\w-]+(?:\.[\w-]+)+")),
            (new(@"phone|\btel|mobile|fax", I), new(@"\+?\d[\d ()/-]{5,}\d")),
            (new(@"date|\bday\b|birth", I), new($@"\b\d{{4}}-\d{{1,2}}-\d{{1,2}}\b|\b\d{{1,2}}[./]\d{{1,2}}[./]\d{{2,4}}\b|\b\d{{1,2}} {Months} \d{{4}}\b|\b{Months} \d{{1,2}}(?:st|nd|rd|th)?,? \d{{4}}\b", I)),
            (new(@"amount|price|total|cost|\bsum\b|fee|salary|pay", I), new(@"[$€£]\s?\d[\d,]*(?:\.\d+)?|\b\d[\d,]*(?:\.\d+)?\s?(?:USD|EUR|GBP|CHF|dollars?|euros?)\b|\b\d[\d,]*\.\d{2}\b", I)),
            (new(@"number|\bno\b|count|quantity|\bid\b|code|\bage\b", I), new(@"\b[\w-]*\d[\w-]*\b")),
        ];

        /// <summary>Extractive: up to three sentences closest to the centroid, in their order.</summary>
        public static IResult GetSummary(string? text)
        {
            var sentences = Embedder.Sentences(text);
            if (sentences.Length <= 3)
                return Results.Json(string.Join(" ", sentences));

            var vectors = Embedder.Encode(sentences);
            var centroid = Enumerable.Range(0, vectors[0].Length).Select(k => vectors.Average(v => v[k])).ToArray();
            var chosen = Enumerable.Range(0, sentences.Length)
                .OrderByDescending(i => Embedder.Cosine(vectors[i], centroid)).Take(3).Order();
            return Results.Json(string.Join(" ", chosen.Select(i => sentences[i])));
        }

        public static IResult AnswerQuestionByText(AnswerRequest request)
        {
            return Results.Json(Closest(request.Question, Embedder.Sentences(request.Text)));
        }

        public static IResult ClassifyText(ClassifyRequest request)
        {
            var classes = (request.Classes ?? []).ToList();
            var (best, score) = Embedder.Best(request.Text, classes.Select(c => $"{c.Key}: {c.Value}").ToList());
            var emotion = EmotionWords.Select(e => (e.Emotion, Count: e.Words.Matches(request.Text ?? "").Count))
                .Where(e => e.Count > 0).OrderByDescending(e => e.Count).Select(e => e.Emotion).FirstOrDefault();
            return Results.Json(new ClassifyTextResponseModel
            {
                Class = best < 0 ? "" : classes[best].Key,
                Emotion = emotion ?? "neutral",
                Accuracy = (int)Math.Round(Math.Clamp(score * 100, 0, 100))
            });
        }

        public static IResult ExtractEntities(EntitiesRequest request)
        {
            var sentences = Embedder.Sentences(request.Text);
            var found = new Dictionary<string, string>();
            foreach (var (name, prompt) in request.Emotions ?? [])
                found[name] = ByPattern(request.Text, $"{name}: {prompt}") ?? Closest($"{name}: {prompt}", sentences);
            return Results.Json(found);
        }

        private static string Closest(string? query, string[] sentences)
        {
            var (best, _) = Embedder.Best(query, sentences);
            return best < 0 ? "" : sentences[best];
        }

        /// <summary>
        /// The value of the pattern the description calls for, taken from the sentence closest to
        /// the description that has one; "" if none has; null if the description calls for no pattern.
        /// </summary>
        public static string? ByPattern(string? text, string description)
        {
            var value = Patterns.FirstOrDefault(p => p.Kind.IsMatch(description)).Value;
            if (value == null)
                return null;
            var sentences = Embedder.Sentences(text);
            var scores = Embedder.Scores(description, sentences);
            return Enumerable.Range(0, sentences.Length).OrderByDescending(i => scores[i])
                .Select(i => value.Match(sentences[i])).FirstOrDefault(m => m.Success)?.Value.Trim() ?? "";
        }

        public static IResult ClusterLines(LinesRequest request)
            => Results.Json(Cluster(request.Lines ?? [], request.MaxDistance, []));

        /// <summary>Each row is compared by the text of all its columns.</summary>
        public static IResult ClusterTable(TableRequest request)
        {
            var columns = request.TableColumnNames ?? [];
            var texts = (request.TableRows ?? [])
                .Select(row => (string?)string.Join(", ", columns.Select(c => row.GetValueOrDefault(c) ?? ""))).ToList();
            return Results.Json(Cluster(texts, request.MaxDistance, columns));
        }

        /// <summary>
        /// Average-linkage clusters on cosine distance, cut at maxDistance, with the silhouette
        /// score of ten cuts up to maxDistance; the best one is the recommended distance.
        /// </summary>
        private static ClusteringResponseModel Cluster(List<string?> texts, double maxDistance, List<string> columns)
        {
            var vectors = Embedder.Encode(texts);
            var d = vectors.Select(a => vectors.Select(b => 1 - Embedder.Cosine(a, b)).ToArray()).ToArray();
            var merges = Dendrogram(d);

            var scores = new Dictionary<string, double>();
            double recommended = maxDistance, bestScore = 0;
            for (int step = 1; step <= 10; step++)
            {
                var distance = Math.Round(maxDistance * step / 10, 4);
                var score = Silhouette(d, Cut(d.Length, merges, distance));
                scores[distance.ToString(CultureInfo.InvariantCulture)] = score;
                if (score > bestScore)
                    (bestScore, recommended) = (score, distance);
            }

            return new ClusteringResponseModel
            {
                Clusters = Cut(d.Length, merges, maxDistance).Select(c => c.Order().ToArray()).OrderBy(c => c[0]).ToArray(),
                SelectedColumns = columns,
                SilhouetteScores = scores,
                RecommendedDistance = recommended
            };
        }

        /// <summary>All average-linkage merges (kept cluster, merged cluster, distance), distances rising.</summary>
        private static List<(int A, int B, double Height)> Dendrogram(double[][] d)
        {
            var dist = d.Select(row => (double[])row.Clone()).ToArray();
            var size = Enumerable.Repeat(1, d.Length).ToArray();
            var alive = Enumerable.Range(0, d.Length).ToList();
            var merges = new List<(int, int, double)>();
            while (alive.Count > 1)
            {
                int a = -1, b = -1;
                foreach (var i in alive)
                    foreach (var j in alive)
                        if (i < j && (a < 0 || dist[i][j] < dist[a][b]))
                            (a, b) = (i, j);
                merges.Add((a, b, dist[a][b]));
                foreach (var k in alive.Where(k => k != a && k != b))
                    dist[a][k] = dist[k][a] = (size[a] * dist[a][k] + size[b] * dist[b][k]) / (size[a] + size[b]);
                size[a] += size[b];
                alive.Remove(b);
            }
            return merges;
        }

        private static List<List<int>> Cut(int n, List<(int A, int B, double Height)> merges, double maxDistance)
        {
            var members = Enumerable.Range(0, n).Select(i => new List<int> { i }).ToArray();
            foreach (var (a, b, _) in merges.Where(m => m.Height <= maxDistance))
            {
                members[a].AddRange(members[b]);
                members[b].Clear();
            }
            return members.Where(m => m.Count > 0).ToList();
        }

        /// <summary>The mean silhouette; 0 when there are fewer than 2 clusters or only singletons.</summary>
        private static double Silhouette(double[][] d, List<List<int>> clusters)
        {
            if (clusters.Count < 2 || clusters.Count >= d.Length)
                return 0;
            double total = 0;
            foreach (var own in clusters.Where(c => c.Count > 1))
                foreach (var i in own)
                {
                    var a = own.Where(j => j != i).Average(j => d[i][j]);
                    var b = clusters.Where(c => c != own).Min(c => c.Average(j => d[i][j]));
                    total += Math.Max(a, b) == 0 ? 0 : (b - a) / Math.Max(a, b);
                }
            return total / d.Length;
        }
    }
}
