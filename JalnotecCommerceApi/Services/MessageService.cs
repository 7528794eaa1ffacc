/*
 * Posts a new message to /api/v1/messages through PostAsyncNoCache and returns what the server
 * sends back.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Messages over /api/v1/messages.
    /// </summary>
    public class MessageService : ServiceBase, IMessageService
    {
        public MessageService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<MessageDto> AddMessage(MessageDto message)
        {
            // A null message returns null without sending anything.
            if (message == null)
            {
                return Task.FromResult<MessageDto>(null);
            }

            return PostAsyncNoCache<MessageDto>("/api/v1/messages", message);
        }
    }
}
