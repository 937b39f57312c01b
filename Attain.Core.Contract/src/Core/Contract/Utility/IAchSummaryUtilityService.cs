/*
 * Declares summary HTML generation for an account or an individual id, plus the account list used
 * for weekly emails.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface IAchSummaryUtilityService : IUtilityService, IServiceWithCache
{
	string GenerateAchSummaryHtml(AccountBasicModel acc);

	string GenerateAchSummaryHtml(int indId);

	ICollection<AccountBasicModel> GetAccountsForWeeklyEmails();
}
