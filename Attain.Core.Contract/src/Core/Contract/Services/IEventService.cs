/*
 * Declares event registration for updates, creations, summaries, provisioning, support tickets and
 * password changes. Every member returns Task of a nullable int, so a caller must handle a null
 * result.
 */
using Attain.Contract.Models;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IEventService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// The generic registration members require T to be a reference type.
        /// </summary>
        Task<int?> RegisterUpdateEventAsync<T>(UpdateModel<T> updateModel) where T : class;
        Task<int?> RegisterCreateEventAsync<T>(CreateModel<T> itemModel) where T : class;

        /// <summary>
        /// One overload takes an account id, the other an account model; both take an optional
        /// sendTo defaulting to null.
        /// </summary>
        Task<int?> AchSummaryGeneratedAsync(int accId, string content, string sendTo = null);
        Task<int?> AchSummaryGeneratedAsync(AccountBasicModel recipientAcc, string content, string sendTo = null);

        Task<int?> UsersProvisionedAsync(int extractId);

        Task<int?> AchSummaryReportAsync(AchSummaryReportModel report);
        
        Task<int?> SupportTicketCreatedAsync(int supportTicketId);

        Task<int?> PasswordResetRequestedAsync(AccountPasswordResetModel reset);

        Task<int?> PasswordChangeCompleteAsync(AccountPasswordResetModel reset);
    }
}
