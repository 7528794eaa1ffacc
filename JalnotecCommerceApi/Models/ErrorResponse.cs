namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// The error a server answered with.
    /// </summary>
    public class ErrorResponse
    {
        public int StatusCode { get; set; }

        public string Message { get; set; }

        /// <summary>The message to show the user; null when the server gave none.</summary>
        public string ExtractErrorMessage()
        {
            return string.IsNullOrWhiteSpace(Message) ? null : Message;
        }
    }
}
