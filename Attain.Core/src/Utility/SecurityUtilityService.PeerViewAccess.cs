/*
 * Reads the global peer-view access setting and keeps stored peer-view access rows in step with
 * the pairs a SQL script computes. GetSecuritySettings takes the setting from the account that has
 * neither an individual nor a company. UpdateIndividualAccess runs the script for one manager, or
 * for all managers when none is given. It compares the result with the existing PeerView rows,
 * adds the missing pairs, removes the stale ones, and saves once.
 */
using System.Linq.Expressions;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Mapping;
using Attain.Contract.Models;
using Attain.Contract.Requests;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Core.Security;
using Attain.Storage.Entities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using static Attain.Core.Security.SecurityScripts;

namespace Attain.Core.Utility;

/// <summary>
/// Security utilities
/// </summary>
[ServiceExport(typeof(ISecurityUtilityService), typeof(IUtilityService))]
public partial class SecurityUtilityService(
		ILogger<SecurityUtilityService> _logger,
		IAttainIocContainer container) : UtilityService(_logger, container), ISecurityUtilityService {

	/// <summary>
	/// Get security configuration
	/// </summary>
	/// <returns></returns>
	public async Task<SecuritySettingsModel> GetSecuritySettings() {
		// When no global setting row exists, a new unsaved setting with value Admin is returned
		// instead.
		return new SecuritySettingsModel {
			CanViewPeerMessages = await Db.Set<AccountSetting>().FirstOrDefaultAsync(s => s.InternalRef == SecConf.PeerViewAccess && s.Account.IndividualId == null && s.Account.CompanyId == null) ?? new AccountSetting {
				Value = SecPeerViewType.Admin
			}
		};
	}

	/// <summary>
	/// Update rel_ind_to_ind_access
	/// </summary>
	/// <returns></returns>
	public async Task UpdateIndividualAccess(int? managerId = null, bool forceRecalc = false) {
		var managerNull = false;
		var recalc = true;
		// Without forceRecalc, a given manager is skipped when it has no account or its account
		// has no peer-view setting row.
		if(!forceRecalc && managerId.HasValue) {
			var corAcc = Db.Set<CORAccount>().SingleByIndId(managerId.Value, true);
			if(corAcc == null || await Db.Set<AccountSetting>().FirstOrDefaultAsync(s => s.InternalRef == "security*peer-view-access" && s.AccountId == corAcc.Id) == null) {
				recalc = false;
			}
		}
		if(recalc) {
			managerNull = !managerId.HasValue;
			// The manager id is spliced into the script as text: 42 becomes "42", and null becomes
			// NULL.
			var peersByManager = ReadSqlScript(SecurityScripts.IndUpdate.PeersByManager).Replace("@managerIndId", managerId.HasValue ? $"{managerId.Value}" : "NULL").StripSqlComments();
			var peersDb = await Db.Database.SqlQueryRaw<SqlPeerItem>(peersByManager).ToListAsync();
			// With no manager, every PeerView row is loaded.
			var peersIndAcc = await Db.Set<CORIndToIndAccess>().Where(x => x.Reason == ProxyReason.PeerView).Where(x => managerNull || x.ManagerId == managerId.Value).ToListAsync();
			var peersGen = peersIndAcc.Select(x => new SqlPeerItem {
				Peer1 = x.Ind1Id,
				Peer2 = x.Ind2Id,
				ManagerId = x.ManagerId!.Value
			}).ToList();
			// Rows that are stored but not computed are removed; computed pairs that are missing
			// are added. For example, stored (1,2) and computed (1,2),(1,3) adds only (1,3).
			var uniqGen = peersGen.Except(peersDb).ToList();
			var uniqDb = peersDb.Except(peersGen).ToList();
			foreach(var peer in uniqDb) {
				await Db.Set<CORIndToIndAccess>().AddAsync(new CORIndToIndAccess {
					Ind1Id = peer.Peer1,
					Ind2Id = peer.Peer2,
					Degree = 100,
					Reason = ProxyReason.PeerView,
					ManagerId = peer.ManagerId
				});
			}
			foreach(var item in uniqGen) {
				// Every matching stored row is removed, so duplicates go too.
				var remObj = peersIndAcc.Where(x => x.Reason == ProxyReason.PeerView && x.ManagerId == item.ManagerId && x.Ind1Id == item.Peer1 && x.Ind2Id == item.Peer2).ToList();
				Db.Set<CORIndToIndAccess>().RemoveRange(remObj);
			}

			//save after remove/add
			await Db.SaveChangesAsync();
		}
	}
}
