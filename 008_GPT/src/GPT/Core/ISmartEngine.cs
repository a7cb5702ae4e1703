namespace GPT.Core;

/// <summary>
/// An engine that the smart steps and the Studio's design-time tools use: text, classification
/// and embeddings.
/// </summary>
public interface ISmartEngine : IGPTEngine, Embeddings.IEmbeddingEngine
{
}
