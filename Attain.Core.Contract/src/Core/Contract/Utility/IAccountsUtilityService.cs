/*
 * Declares account utilities for password and SSO sign-in, device URI and identity-token checks,
 * avatars, proxy access, password reset and multi-factor authentication. Several operations come
 * as a synchronous and asynchronous pair with matching parameters. The MFA members share a string
 * token: BuildMfaToken yields one from an account id, and the QR-code, verify and auth-code email
 * members take it back.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface IAccountsUtilityService : IUtilityService, IServiceWithCache
{
	Task<string> ValidateUriAsync(DeviceSignInModel device, Uri uri);

	string ValidateUri(DeviceSignInModel device, Uri uri);

	Task<bool> ValidateIdentityAsync(IdentityValidationModel identity, string token);

	bool ValidateIdentity(IdentityValidationModel identity, string token);

	/// <summary>
	/// Returns a named tuple of the account and a result string rather than the account alone.
	/// </summary>
	Task<(AccountModel account, string result)> SignInAsync(SignInModel account);

	Task<AccountContextModel> SignInBySsoAsync(string upn);

	Task<HttpResponseMessage> GetAvatarAsync(string id, string ix = null, int? size = 48);

	HttpResponseMessage GetAvatar(string id, string ix = null, int? size = 48);

	/// <summary>
	/// The proxy list is paged with skip 0 and take 50 by default, and the keyword is optional.
	/// </summary>
	ICollection<IndItemModel> GetAccessibleProxies(int skip = 0, int take = 50, string keyword = null);
	Task<ICollection<IndItemModel>> GetAccessibleProxiesAsync(int skip = 0, int take = 50, string keyword = null);
	bool HasAccessibleProxies();

	AccountContextModel SetProxy(int id);

	/// <summary>
	/// Both batch lookups take an array of individual ids and return a read-only dictionary keyed
	/// by those ids.
	/// </summary>
	Task<IReadOnlyDictionary<int, Attain.Contract.Models.Ai.IndProxyTargetsModel>> GetProxyTargetsBatchAsync(int[] indIds);

	Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetProxyActorsBatchAsync(int[] indIds);

	AccountPasswordResetModel CreatePasswordResetItem(string email);

	AccountPasswordResetModel ChangePassword(AccountNewPasswordModel model);

	byte[] GetMfaQrCodeBytes(string token);

	string BuildMfaToken(int accountId);

	string GetMfaQrCode64(string token);

	AccountModel VerifyMfaCode(string token, string code);

	void SendMfaAuthCodeEmail(string token, string requestorIp);

	void SendMfaVerificationCodeEmail(int accountId);
}
