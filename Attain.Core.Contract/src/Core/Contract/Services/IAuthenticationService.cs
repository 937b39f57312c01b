/*
 * Offers a synchronous sign-in that returns a bool and reports a message through an out parameter,
 * and an async sign-in returning an account context.
 */
using Attain.Contract.Models;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IAuthenticationService : ICoreService, IServiceWithCache
    {
        bool SignIn(string username, string password, out string message);

        Task<AccountContextModel> SignInAsync(string username, string password);
    }
}
