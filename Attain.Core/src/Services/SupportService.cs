/*
 * Exposes support-ticket creation, lookup, paged listing, update and deletion, plus the category
 * and status lists, as a scoped service exported under ISupportService and ICoreService. Each
 * member awaits the matching call on Utility.Support with its arguments unchanged, so helper
 * exceptions surface through the returned task. The class keeps no state between calls.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Services;

[ServiceFilter]
[ServiceExport(typeof(ISupportService), typeof(ICoreService), DependencyScope.Scoped)]
public class SupportService : CoreService, ISupportService
{
	public SupportService(CoreDependencies coreDependencies) : base(coreDependencies)
	{
	}

	[LogBefore("create new support ticket for account '#{acc.Id}'.")]
	public async Task<SupportTicketItemModel> CreateAsync(SupportTicketItemModel ticket) => await Utility.Support.CreateAsync(ticket);

	[LogBefore("default ticket.")]
	public async Task<SupportTicketItemModel> DefaultTicketAsync() => await Utility.Support.DefaultTicketAsync();

	/// <summary>
	/// The checksum travels with the id to the helper, and nothing in this class compares or
	/// validates it.
	/// </summary>
	[LogBefore("delete support ticket id '#{id}'")]
	public async Task<bool> DeleteAsync(int id, string checksum) => await Utility.Support.DeleteAsync(id, checksum);

	[LogBefore("support categories list.")]
	public async Task<ICollection<SupportCategoryModel>> GetCategoriesAsync() => await Utility.Support.GetCategoriesAsync();

	[LogBefore("get support statuses list.")]
	public async Task<ICollection<StaItemModel>> GetStatusesAsync() => await Utility.Support.GetStatusesAsync();

	[LogBefore("ticket with Id '#{id}' for account '#{acc.Id}'.")]
	public async Task<SupportTicketItemModel> GetTicketAsync(int id) => await Utility.Support.GetTicketAsync(id);

	/// <summary>
	/// skip and take are forwarded without range checks, so negative or oversized values reach the
	/// helper as given.
	/// </summary>
	[LogBefore("list of support tickets for account")]
	public async Task<ICollection<SupportTicketItemModel>> GetTicketListForCurrentUserAsync(int skip, int take) => await Utility.Support.GetTicketListForCurrentUserAsync(skip, take);

	/// <summary>
	/// This list uses the same skip and take paging as the current-user list, again forwarded
	/// without checks.
	/// </summary>
	[LogBefore("list of all support tickets.")]
	public async Task<ICollection<SupportTicketItemModel>> GetTicketListsAsync(int skip, int take) => await Utility.Support.GetTicketListsAsync(skip, take);

	[LogBefore("update support ticket id '#{ticket.Id}' for account '#{acc.Id}'.")]
	public async Task<SupportTicketItemModel> UpdateAsync(SupportTicketItemModel ticket) => await Utility.Support.UpdateAsync(ticket);

}
