namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Messages between users (quote communication).
    /// </summary>
    public interface IMessageService
    {
        /// <summary>Sends a message; null when it was not sent.</summary>
        Task<MessageDto> AddMessage(MessageDto message);
    }
}
