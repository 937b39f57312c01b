using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface ISupportService : ICoreService, IServiceWithCache
    {
        Task<ICollection<SupportTicketItemModel>> GetTicketListForCurrentUserAsync(int skip, int take);
        Task<SupportTicketItemModel> CreateAsync(SupportTicketItemModel ticket);
        Task<SupportTicketItemModel> GetTicketAsync(int id);
        Task<SupportTicketItemModel> DefaultTicketAsync();
        Task<ICollection<SupportCategoryModel>> GetCategoriesAsync();
        Task<ICollection<StaItemModel>> GetStatusesAsync();
        Task<SupportTicketItemModel> UpdateAsync(SupportTicketItemModel ticket);
        Task<bool> DeleteAsync(int id, string checksum);
    }
}
