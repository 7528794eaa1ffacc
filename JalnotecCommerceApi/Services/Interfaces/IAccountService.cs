namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    public interface IAccountService
    {
        /// <summary>The signed-in user's account; null when not signed in or on failure.</summary>
        Task<Account> GetCurrentAccountAsync();
    }
}
