/*
 * Converts RecorderApplicationOptions to a string and back, reading from a character span.
 */
using System;

namespace EVVIVIO.Recorder.Options
{
    public interface IRecorderApplicationOptionsSerializer
    {
        string Serialize(RecorderApplicationOptions options);

        RecorderApplicationOptions Deserialize(ReadOnlySpan<char> serializedValue);
    }
}
