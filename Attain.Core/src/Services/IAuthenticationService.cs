using System.Threading.Tasks;

using Attain.Contract.Models;
using Attain.Core.Contract;

namespace Attain.Core.Services
{
    public interface IAuthenticationService : ICoreService, IServiceWithCache
    {
        bool SignIn(string username, string password, out string message);
        Task<AccountContextModel> SignInAsync(string username, string password);
    }
}
