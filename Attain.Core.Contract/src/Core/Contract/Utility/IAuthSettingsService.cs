/*
 * Declares password policy reads: next expiry date, now or since a given time, a minimum-password
 * setting and a complexity switch. The reuse check also returns its reason through an out string.
 */
namespace Attain.Core.Contract.Utility;

public interface IAuthSettingsService : IUtilityService, IServiceWithCache
{
	DateTime? GetNextPasswordExpireDate();

	DateTime? GetNextPasswordExpireDate(DateTime since);

	int GetMinAccountPassword();

	bool EnforcePasswordComplexity();

	bool ValidatePasswordReuse(int accId, string value, out string message);
}
