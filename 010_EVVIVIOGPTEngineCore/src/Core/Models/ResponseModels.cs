using System.Collections.Generic;

namespace EVVIVIO.GPT.Engine.Core.Models
{
    /// <summary>The embedding of one input text, in the order the texts were sent.</summary>
    public class GetEmbeddingsResponseModel
    {
        public string Text { get; set; }

        public List<double> Embeddings { get; set; }
    }

    /// <summary>The recognised class of a text and the emotion it carries.</summary>
    public class ClassifyTextResponseModel
    {
        public string Class { get; set; }

        public string Emotion { get; set; }

        /// <summary>How sure the service is, from 0 to 100.</summary>
        public int Accuracy { get; set; }
    }

    /// <summary>
    /// Clusters as lists of line or row indexes, the silhouette score of each distance tried and
    /// the distance the service recommends.
    /// </summary>
    public class ClusteringResponseModel
    {
        public int[][] Clusters { get; set; }

        /// <summary>The table columns the rows were compared by; empty for lines.</summary>
        public List<string> SelectedColumns { get; set; }

        public Dictionary<string, double> SilhouetteScores { get; set; }

        public double RecommendedDistance { get; set; }
    }
}

namespace EVVIVIO.GPT.Engine.Core.Models.Chat
{
    public class ChatMessage
    {
        /// <summary>"system", "user" or "assistant".</summary>
        public string Role { get; set; }

        public string Content { get; set; }
    }
}

namespace EVVIVIO.GPT.Engine.Core.Models.Functions
{
    /// <summary>A function the service may choose for the conversation.</summary>
    public class Function
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public List<FunctionParameter> Parameters { get; set; } = new();
    }

    public class FunctionParameter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool Required { get; set; }
    }

    /// <summary>The chosen function with the arguments taken from the conversation.</summary>
    public class SelectedFunction
    {
        public string Name { get; set; }

        public Dictionary<string, string> Arguments { get; set; } = new();
    }
}

namespace EVVIVIO.GPT.Engine.Core.Models.Desktop
{
    /// <summary>A desktop window or control as the service sees it, with its children.</summary>
    public class UiDescription
    {
        public string Name { get; set; }

        public string ControlType { get; set; }

        public string AutomationId { get; set; }

        public string Text { get; set; }

        /// <summary>Where the element sits under its window, e.g. "0/3/1".</summary>
        public string TreePath { get; set; }

        public List<UiDescription> Children { get; set; } = new();
    }
}
