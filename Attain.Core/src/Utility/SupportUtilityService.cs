/*
 * Serves support tickets for the current account: it lists, reads, creates, updates and deletes
 * CORSupport rows through the shared Db context, and supplies lookup lists of categories and
 * ticket statuses. Each Async method calls its synchronous twin on the calling thread and wraps
 * the finished result in a completed task. The current account comes from
 * AccountContext.Service.Get(). Touching another account's ticket, or listing tickets across all
 * accounts, first requires ValidateFeature for SiteManagementEnabled. Ticket statuses are those
 * whose Subject.InternalRef is "tic". A description may be edited, or a ticket deleted, only while
 * its status InternalRef is "22".
 */
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain;

namespace Attain.Core.Utility;

[ServiceExport(typeof(ISupportUtilityService), typeof(IUtilityService))]
public class SupportUtilityService : UtilityService, ISupportUtilityService
{
	public SupportUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

	[LogBefore("list of support tickets for account")]
	public async Task<ICollection<SupportTicketItemModel>> GetTicketListForCurrentUserAsync(int skip, int take)
	{
		// Task.FromResult wraps a value that is already computed, so the query has fully run
		// before the await; every wrapper below behaves the same way.
		return await Task.FromResult(GetTicketListForCurrentUser(skip, take));
	}

	[LogBefore("list of all support tickets.")]
	public async Task<ICollection<SupportTicketItemModel>> GetTicketListsAsync(int skip, int take)
	{
		return await Task.FromResult(GetTicketLists(skip, take));
	}

	[LogBefore("create new support ticket for account '#{acc.Id}'.")]
	public async Task<SupportTicketItemModel> CreateAsync(SupportTicketItemModel ticket)
	{
		return await Task.FromResult(Create(ticket));
	}

	[LogBefore("ticket with Id '#{id}' for account '#{acc.Id}'.")]
	public async Task<SupportTicketItemModel> GetTicketAsync(int id)
	{
		return await Task.FromResult(GetTicket(id));
	}

	[LogBefore("default ticket.")]
	public async Task<SupportTicketItemModel> DefaultTicketAsync()
	{
		return await Task.FromResult(DefaultTicket());
	}

	[LogBefore("support categories list.")]
	public async Task<ICollection<SupportCategoryModel>> GetCategoriesAsync()
	{
		return await Task.FromResult(GetCategories());
	}

	[LogBefore("get support statuses list.")]
	public async Task<ICollection<StaItemModel>> GetStatusesAsync()
	{
		return await Task.FromResult(GetStatuses());
	}

	[LogBefore("update support ticket id '#{ticket.Id}' for account '#{acc.Id}'.")]
	public async Task<SupportTicketItemModel> UpdateAsync(SupportTicketItemModel ticket)
	{
		return await Task.FromResult(Update(ticket));
	}

	[LogBefore("delete support ticket id '#{id}'")]
	public async Task<bool> DeleteAsync(int id, string checksum)
	{
		return await Task.FromResult(Delete(id, checksum));
	}


	//--------------

	[LogBefore("list of support tickets for account")]
	public ICollection<SupportTicketItemModel> GetTicketListForCurrentUser(int skip, int take)
	{
		// Only tickets whose AccountId equals the current account's Id are kept, and the includes
		// load account, individual, status and category for ToModel.
		var acc = AccountContext.Service.Get();

		// Tickets are ordered newest first, and skip and take page that order; for example, skip
		// 20 and take 10 give the 21st to 30th most recent. The first ToList runs the SQL, and
		// ToModel then maps the rows in memory.
		return Db.Set<CORSupport>()
			.Where(t => t.AccountId == acc.Id)
			.Include(x => x.Account).ThenInclude(a => a.Ind)
			.Include(x => x.Status)
			.Include(x => x.Category)
			.OrderByDescending(x => x.CreatedAt)
			.Skip(skip)
			.Take(take)
			.ToList()
			.Select(t =>
			{
				return t.ToModel();
			})
			.ToList();
	}

	[LogBefore("list of all support tickets.")]
	public ICollection<SupportTicketItemModel> GetTicketLists(int skip, int take)
	{
		// The feature check runs before any query, because no account filter follows and this list
		// covers every ticket.
		AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);

		return Db.Set<CORSupport>()
			.Include(x => x.Account)
			.ThenInclude(a => a.Ind)
			.Include(x => x.Category)
			.Include(x => x.Status)
			.OrderByDescending(x => x.CreatedAt)
			.Skip(skip)
			.Take(take)
			.ToList()
			.Select(t =>
			{
				return t.ToModel();
			})
			.ToList();
	}

	[LogBefore("create new support ticket for account '#{acc.Id}'.")]
	public SupportTicketItemModel Create(SupportTicketItemModel ticket)
	{
		var acc = AccountContext.Service.Get();
		// An account Id at its default value means no account was resolved for the individual, so
		// nothing is written.
		if (acc.Id == default)
		{
			throw new AttainException($"There is no account associated with this individual (id {acc.IndividualId}).");
		}

		// If the ticket names a category, that category row is used; otherwise the first category
		// row is taken.
		var categoryId = (ticket.Category?.Id != null
			? Db.Set<REFSupportCategory>().FirstOrDefault(c => c.Id == ticket.Category.Id)
			: Db.Set<REFSupportCategory>().FirstOrDefault()).Id;

		// The status falls back to the "tic" status flagged Default, then to any "tic" status. The
		// incoming StatusData Id overrides it when non-null.
		var defa = Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(x => x.Subject.InternalRef == "tic" && x.Default);
		if (defa == null)
		{
			defa = Db.Set<REFStatus>().FirstOrDefault(x => x.Subject.InternalRef == "tic");
		}

		var statusId = ticket.StatusData?.Id ?? defa.Id;

		var sup = new CORSupport
		{
			AccountId = acc.Id,
			Platform = ticket.Platform,
			Description = ticket.Description,
			AppLog = ticket.ApplicationLog,
			CategoryId = categoryId,
			StatusId = statusId,
		};

		Db.Set<CORSupport>().Add(sup);

		Db.SaveChanges();

		// The account and its individual are loaded onto the saved entity so ToModel can fill its
		// account fields.
		sup.Account = Db.Set<CORAccount>().Include(a => a.Ind).FirstOrDefault(a => a.Id == acc.Id);

		return sup.ToModel();
	}

	[LogBefore("ticket with Id '#{id}' for account '#{acc.Id}'.")]
	public SupportTicketItemModel GetTicket(int id)
	{
		var acc = AccountContext.Service.Get();

		var ticket = Db.Set<CORSupport>()
			.Include(x => x.Account).ThenInclude(a => a.Ind)
			.Include(x => x.Status)
			.Include(x => x.Category)
			.FirstOrDefault(x => x.Id == id);

		// A missing id yields an empty model rather than null or an exception, whereas Delete
		// throws in the same case.
		if (ticket == null)
		{
			return new SupportTicketItemModel();
		}

		// Reading another account's ticket needs SiteManagementEnabled; reading your own does not.
		if (ticket.AccountId != acc.Id)
		{
			AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);
		}

		return ticket.ToModel();
	}

	[LogBefore("default ticket.")]
	public SupportTicketItemModel DefaultTicket()
	{
		// This builds a prefill from the first category and the default "tic" status. Each falls
		// back to an empty model when no row exists, so neither property is null.
		var catEntry = Db.Set<REFSupportCategory>().FirstOrDefault();
		var category = catEntry != null ? catEntry.ToModel() : new SupportCategoryModel();

		var staEntry = Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(x => x.Subject.InternalRef == "tic" && x.Default);
		if (staEntry == null)
		{
			staEntry = Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(x => x.Subject.InternalRef == "tic");
		}

		var statusData = staEntry != null ? staEntry.ToItemModelLight() : new StaItemModel();

		return new SupportTicketItemModel
		{
			Category = category,
			StatusData = statusData,
		};
	}

	[LogBefore("support categories list.")]
	public ICollection<SupportCategoryModel> GetCategories()
	{
		return Db.Set<REFSupportCategory>()
			.ToList()
			.Select(x =>
			{
				return x.ToModel();
			})
			.ToList();
	}

	[LogBefore("get support statuses list.")]
	public ICollection<StaItemModel> GetStatuses()
	{
		// Only statuses whose subject InternalRef is "tic" are returned, and the filter runs in
		// SQL.
		return Db.Set<REFStatus>()
			.Where(x => x.Subject.InternalRef == "tic")
			.ToList()
			.Select(x =>
			{
				return x.ToItemModelLight();
			})
			.ToList();
	}

	[LogBefore("update support ticket id '#{ticket.Id}' for account '#{acc.Id}'.")]
	public SupportTicketItemModel Update(SupportTicketItemModel ticket)
	{
		var acc = AccountContext.Service.Get();
		// SingleOrDefault throws if more than one row has this Id; if none does, the method
		// returns null.
		var enti = Db.Set<CORSupport>().Include(x => x.Status).SingleOrDefault(x => x.Id == ticket.Id);

		if (enti != null)
		{
			if (enti.AccountId != acc.Id)
			{
				AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);
			}
			// Changing the status needs SiteManagementEnabled, even on your own ticket.
			if (enti.StatusId != ticket.StatusData.Id)
			{
				//status updated
				AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);
			}
			// The description is compared after trimming, so a difference only in surrounding
			// whitespace is not an edit. A real change is allowed only while the stored status
			// InternalRef is "22", and that check uses the status before the new StatusId is
			// applied.
			var desc = ticket.Description?.Trim();
			if (enti.Description != desc)
			{
				//description updated
				if (enti.Status.InternalRef != "22")
				{
					throw new AttainException("Only new support requests can be edited.");
				}
				enti.Description = desc;
			}

			// The status is written in every case, and the incoming model is returned as-is rather
			// than re-read.
			enti.StatusId = ticket.StatusData.Id;
			Db.SaveChanges();
			return ticket;
		}
		return null;
	}

	[LogBefore("delete support ticket id '#{id}'")]
	public bool Delete(int id, string checksum)
	{
		// A missing id throws here, unlike GetTicket.
		var enti = Db.Set<CORSupport>().Include(x => x.Status).FirstOrDefault(x => x.Id == id);

		if (enti == null)
		{
			Log.Error($"Not found in the database while deleting support request with Id = {id}");

			throw new AttainException("Support request not found in the database.");
		}

		var acc = AccountContext.Service.Get();
		if (enti.AccountId != acc.Id)
		{
			AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);
		}

		// The expected checksum is Crc32 of the id's decimal text; for example, id 42 hashes "42".
		// The caller's string must equal it or pass IsReverseValid, otherwise the
		// ValidationException at the end is thrown.
		var calculatedCs = Crc32.For($"{id}");
		//check the regular way
		if (calculatedCs == checksum || Crc32.IsReverseValid(calculatedCs, checksum))
		{
			//check if the request can be deleted
			if (enti.Status.InternalRef != "22")
			{
				throw new AttainException("Only new support requests can be deleted.");
			}

			Db.Set<CORSupport>().Remove(enti);
			Db.SaveChanges();
			return true;
		}
		throw new ValidationException("The request to delete a support request is not secured properly.");
	}
}
