using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface INotesService : ICoreService, IServiceWithCache
    {
        Task<NoteModel> GetDefaultAsync();
    }
}
