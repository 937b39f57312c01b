/*
 * Stores and updates GAIChatAction rows through the shared Db context. RecordActionAsync inserts a
 * row with status Proposed, and the list methods read a session's rows. AcceptActionAsync or
 * RejectActionAsync later loads one row by Id and moves it to Accepted or Rejected. Each write
 * resolves the acting account the same way, and each method saves immediately, so one call is one
 * save.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// The lifecycle of a chat proposal: recording an action the assistant performed, listing a
/// session's actions, and accepting or rejecting them.
/// </summary>
[ServiceExportAttribute(typeof(IChatActionUtilityService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
public class ChatActionUtilityService : AiCoreUtilityService, IChatActionUtilityService
{
	public ChatActionUtilityService(AiCoreDependencies coreDependencies) : base(coreDependencies)
	{
	}

	#region create

	public async Task<GAIChatAction> RecordActionAsync(int sessionId, int workspaceId, int recordId,
		string recordType, string actionType, string reasonText, CancellationToken cancellationToken = default)
	{
		// The acting account is the current account's Id when positive, else the account behind a
		// proxy, else 0. A missing context also gives 0 here.
		var current = AccountContext.Current;
		var accountId = current?.Id > 0
			? current.Id
			: current?.IsProxy == true ? current.NonProxyAccount?.Id ?? 0 : 0;

		var model = new GAIChatAction
		{
			SessionId = sessionId,
			WorkspaceId = workspaceId,
			RecordId = recordId,
			RecordType = recordType,
			ActionType = actionType,
			Status = "Proposed",
			PerformedBy = accountId
		};
		// A null reason is stored as an empty string.
		model.ReasonText = reasonText ?? string.Empty;

		Db.Set<GAIChatAction>().Add(model);
		await Db.SaveChangesAsync(cancellationToken);

		Log.Info($"Recorded chat action: {actionType} {recordType} #{recordId} in workspace #{workspaceId}, session #{sessionId}.");

		return model;
	}

	#endregion

	#region list

	/// <summary>
	/// Rows are read without change tracking and ordered highest Id first.
	/// </summary>
	public async Task<List<GAIChatAction>> GetActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default)
		=> await Db.Set<GAIChatAction>().AsNoTracking().Where(a => a.SessionId == sessionId)
			.OrderByDescending(a => a.Id).ToListAsync(cancellationToken);

	/// <summary>
	/// This returns the same rows in the same order, each converted with ToModel.
	/// </summary>
	public async Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default)
		=> (await GetActionsForSessionAsync(sessionId, cancellationToken)).Select(a => a.ToModel()).ToList();

	#endregion

	#region status

	/// <summary>
	/// Marks a proposal Accepted. The stored reasoning survives the verb — the accepted row is as
	/// much a part of the record as the proposed one.
	/// </summary>
	public async Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default)
	{
		// An unknown Id throws ArgumentException rather than returning false.
		var model = await Db.Set<GAIChatAction>().FirstOrDefaultAsync(a => a.Id == actionId, cancellationToken)
			?? throw new ArgumentException($"Chat action for the provided ID={actionId} not found", nameof(actionId));
		var current = AccountContext.Current;
		var accountId = current.Id > 0
			? current.Id
			: current.IsProxy ? current.NonProxyAccount?.Id ?? 0 : 0;

		model.Status = "Accepted";
		// The decision time is stored in UTC.
		model.ApprovedOn = DateTime.UtcNow;
		model.ApprovedBy = accountId;

		Db.Set<GAIChatAction>().Modify(model);

		// Returns true when the save wrote at least one row.
		return await Db.SaveChangesAsync() > 0;
	}

	/// <summary>Marks a proposal Rejected; its stored record is kept for the trail.</summary>
	public async Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default)
	{
		// Loading, account resolution and saving mirror AcceptActionAsync, and only the status
		// value differs.
		var model = await Db.Set<GAIChatAction>().FirstOrDefaultAsync(a => a.Id == actionId, cancellationToken)
			?? throw new ArgumentException($"Chat action for the provided ID={actionId} not found", nameof(actionId));
		var current = AccountContext.Current;
		var accountId = current.Id > 0
			? current.Id
			: current.IsProxy ? current.NonProxyAccount?.Id ?? 0 : 0;

		model.Status = "Rejected";
		// Rejection fills the same ApprovedOn and ApprovedBy fields as acceptance, so they hold
		// who decided and when for either outcome.
		model.ApprovedOn = DateTime.UtcNow;
		model.ApprovedBy = accountId;

		Db.Set<GAIChatAction>().Modify(model);

		return await Db.SaveChangesAsync() > 0;
	}

	#endregion
}
