/*
 * Declares event registration for item updates and creations, summary emails and reports, user
 * provisioning, support tickets and password resets, each returning a nullable int. Most have a
 * synchronous twin in the region below. Report and password-reset events have no such twin.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface IEventUtilityService : IUtilityService, IServiceWithCache
{
	/// <summary>
	/// Generic over the changed item's class type, which is wrapped in an UpdateModel here or a
	/// CreateModel for creation.
	/// </summary>
	Task<int?> RegisterUpdateEventAsync<T>(UpdateModel<T> updateModel) where T : class;

	Task<int?> RegisterCreateEventAsync<T>(CreateModel<T> itemModel) where T : class;

	/// <summary>
	/// The recipient is given either by account id or as an AccountBasicModel, and sendTo is
	/// optional and null by default.
	/// </summary>
	Task<int?> AchSummaryGeneratedAsync(int accId, string content, string sendTo = null);

	Task<int?> AchSummaryGeneratedAsync(AccountBasicModel recipientAcc, string content, string sendTo = null);

	Task<int?> UsersProvisionedAsync(int extractId);

	Task<int?> AchSummaryReportAsync(AchSummaryReportModel report);

	Task<int?> SupportTicketCreatedAsync(int supportTicketId);

	Task<int?> PasswordResetRequestedAsync(AccountPasswordResetModel reset);

	Task<int?> PasswordChangeCompleteAsync(AccountPasswordResetModel reset);

	#region async out - bah!
	int? RegisterUpdateEvent<T>(UpdateModel<T> updateModel) where T : class;

	int? RegisterCreateEvent<T>(CreateModel<T> itemModel) where T : class;

	int? AchSummaryGenerated(int accId, string content, string sendTo = null);

	int? AchSummaryGenerated(AccountBasicModel recipientAcc, string content, string sendTo = null);

	int? UsersProvisioned(int extractId);

	int? SupportTicketCreated(int supportTicketId);
	#endregion
}
