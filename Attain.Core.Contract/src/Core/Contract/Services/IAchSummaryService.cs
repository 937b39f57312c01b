/*
 * Declares the weekly summary steps: list the accounts to mail, render an account's summary as
 * HTML, and send a summary for an individual id with an optional sendTo that defaults to null.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IAchSummaryService : ICoreService, IServiceWithCache
    {
        Task<string> GenerateAchSummaryHtmlAsync(AccountBasicModel acc);

        Task<ICollection<AccountBasicModel>> GetAccountsForWeeklyEmailsAsync();

        Task SendAchSummaryAsync(int indId, string sendTo = null);
    }
}
