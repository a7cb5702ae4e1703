/*
 * Gives callers access to an engine through a single read-only property.
 */
namespace GPT.Core;

public interface IGptEngineProvider
{
    ISmartEngine Engine { get; }

}
