namespace EvvivioRpa.Helpers.Pipes.Services.Exceptions
{
    /// <summary>No browser with the suite's extension is connected, or its connection closed before it answered.</summary>
    public class WebHostConnectException : Exception
    {
        public WebHostConnectException(string message) : base(message)
        {
        }

        public WebHostConnectException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
