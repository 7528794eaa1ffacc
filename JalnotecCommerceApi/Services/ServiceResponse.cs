namespace Jalnotec.Commerce.API.Services
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// An answer that carries either the model or the server's error.
    /// </summary>
    public class ServiceResponse<T>
    {
        public T Model { get; set; }

        public ErrorResponse Error { get; set; }
    }
}
