namespace EVVIVIO.Recorder.Picker
{
    /// <summary>How many elements an XPath found, all of them highlighted.</summary>
    public sealed record HighlightResult(int Count)
    {
        public bool IsFound => Count > 0;
    }
}
