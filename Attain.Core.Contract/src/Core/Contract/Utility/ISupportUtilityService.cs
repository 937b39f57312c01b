/*
 * Declares the support-ticket contract: skip-and-take paged listing, create, read, update and
 * delete, plus lookups of categories and statuses. Every async member has a sync twin with the
 * same parameters, though the sync group lists them in a different order.
 */
namespace Attain.Core.Contract.Utility
{
    using Attain.Contract.Models;

    public interface ISupportUtilityService : IUtilityService, IServiceWithCache
    {
        // async
        Task<ICollection<SupportTicketItemModel>> GetTicketListForCurrentUserAsync(int skip, int take);
        Task<ICollection<SupportTicketItemModel>> GetTicketListsAsync(int skip, int take);
        Task<SupportTicketItemModel> CreateAsync(SupportTicketItemModel ticket);
        Task<SupportTicketItemModel> GetTicketAsync(int id);
        Task<SupportTicketItemModel> DefaultTicketAsync();
        Task<ICollection<SupportCategoryModel>> GetCategoriesAsync();
        Task<ICollection<StaItemModel>> GetStatusesAsync();
        Task<SupportTicketItemModel> UpdateAsync(SupportTicketItemModel ticket);
        /// <summary>
        /// Deletion requires the checksum as well as the id, so a caller holding only an id cannot
        /// delete. The sync Delete takes the same pair.
        /// </summary>
        Task<bool> DeleteAsync(int id, string checksum);


        // sync
        ICollection<SupportTicketItemModel> GetTicketListForCurrentUser(int skip, int take);
        SupportTicketItemModel Create(SupportTicketItemModel ticket);
        SupportTicketItemModel GetTicket(int id);
        SupportTicketItemModel DefaultTicket();
        ICollection<SupportCategoryModel> GetCategories();
        ICollection<StaItemModel> GetStatuses();
        SupportTicketItemModel Update(SupportTicketItemModel ticket);
        bool Delete(int id, string checksum);
        ICollection<SupportTicketItemModel> GetTicketLists(int skip, int take);
    }
}
