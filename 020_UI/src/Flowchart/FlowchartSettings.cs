namespace UI.Flowchart
{
	/// <summary>
	/// Size limits for flowchart steps in device-independent units. The limits are constants, while
	/// the initial width can be changed per instance.
	/// </summary>
	public sealed class FlowchartSettings
    {
        public const double StepMinWidth            = 200.0;
        public const double StepMaxWidth            = 1000.0;
        public const double StepMinHeight           = 50.0;

        private const double DefaultStepInitialWidth = 360.0;
        public double StepInitialWidth { get; set; }

        public FlowchartSettings()
        {
            // New steps start at 360, which lies between StepMinWidth 200 and StepMaxWidth 1000.
            StepInitialWidth = DefaultStepInitialWidth;
        }
    }
}
