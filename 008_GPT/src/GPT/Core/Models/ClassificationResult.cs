/*
 * Result of classifying text: the chosen class name and an integer accuracy.
 */
namespace GPT.Core.Models
{
    public struct ClassificationResult
    {
        public int Accuracy;
        public string Class;
    }
}
