namespace EVVIVIO.Recorder.Picker
{
    /// <summary>How an element is picked, from the Recorder's options.</summary>
    public sealed class ElementPickOptions
    {
        /// <summary>Only the top-level element (the window) under the pointer is taken.</summary>
        public bool RootElementOnly { get; init; }
    }
}
