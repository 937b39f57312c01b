/*
 * Exposes account operations: URI and identity validation, password and SSO sign-in, proxy
 * selection, password reset, avatars, and MFA setup and verification. Most methods forward their
 * arguments unchanged to Utility.Accounts and return its result as is. The two MFA switches
 * instead read a boolean from the REFSetting set through Db, and GetSettings goes to
 * Utility.Settings. Each method carries a LogBefore template whose braces name its parameters. The
 * class holds no fields of its own.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    /// <summary>
    /// Provides core account functionality.
    /// </summary>
    [ServiceFilter]
    [ServiceExport(typeof(IAccountsService), typeof(ICoreService), DependencyScope.None)]
    public class AccountsService : CoreService, IAccountsService
    {
        /// <summary>
        /// Db and Utility are not declared here; they are inherited from the base class, which is
        /// built from these dependencies.
        /// </summary>
        public AccountsService(CoreDependencies coreDependencies) : base(coreDependencies) { }

        /// <inheritdoc/>
        [LogBefore("validate the account wizard URI '{uri}' for device '{device.Name}'")]
        public async Task<string> ValidateUriAsync(DeviceSignInModel device, System.Uri uri)
        {
            return await Utility.Accounts.ValidateUriAsync(device, uri);
        }

        /// <inheritdoc/>
        [LogBefore("validate the account wizard identity '{identity.Identity}'")]
        public async Task<bool> ValidateIdentityAsync(IdentityValidationModel identity, string token)
        {
            return await Utility.Accounts.ValidateIdentityAsync(identity, token);
        }

        /// <inheritdoc/>
        [LogBefore("perform user sign in")]
        public async Task<(AccountModel, string)> SignInAsync(SignInModel account)
        {
            // The tuple pairs the account with a string; both come back exactly as
            // Utility.Accounts produced them.
            return await Utility.Accounts.SignInAsync(account);
        }

        /// <inheritdoc/>
        [LogBefore("get information whether the multi-factor authentication is enabled")]
        public bool IsMfaEnabled()
        {
            // Reads the AuthMfaEnabled flag through the GetSetting extension; nothing is kept in
            // this class between calls.
            return Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEnabled);
        }

        /// <inheritdoc/>
        [LogBefore("get information whether MFA email code is enabled")]
        public bool IsMfaEmailEnabled()
        {
            // This is a separate flag; the method does not check AuthMfaEnabled, so a caller
            // wanting "MFA by email is active" must check both.
            return Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEmailEnabled);
        }

        /// <inheritdoc/>
        [LogBefore("get account settings for the current account")]
        public AccountSettingsModel GetSettings()
        {
            return Utility.Settings.GetAccountSettings();
        }

        /// <inheritdoc/>
        [LogBefore("get avatar for user '{id}' with size {size}")]
        public async Task<HttpResponseMessage> GetAvatarAsync(string id, string ix = null, int? size = 48)
        {
            // Omitted arguments default to a null ix and a size of 48. The HTTP response is passed
            // back untouched, so its status and content are whatever the utility built.
            return await Utility.Accounts.GetAvatarAsync(id, ix, size);
        }

        /// <inheritdoc/>
        [LogBefore("get accessible proxy individuals async")]
        public async Task<ICollection<IndItemModel>> GetAccessibleProxiesAsync(int skip = 0, int take = 50, string keyword = null)
        {
            // With no arguments this returns the first 50 matches with no keyword filter; skip and
            // take reach the utility unchecked.
            return await Utility.Accounts.GetAccessibleProxiesAsync(skip, take, keyword);
        }

        /// <inheritdoc/>
        [LogBefore("set proxy to individual #{id} async")]
        public async Task<AccountContextModel> SetProxyAsync(int id)
        {
            // SetProxy runs synchronously; Task.FromResult only wraps its result to fit the async
            // signature.
            return await Task.FromResult(Utility.Accounts.SetProxy(id));
        }

        /// <inheritdoc/>
        [LogBefore("perform user sign in via SSO for '{upn}'")]
        public async Task<AccountContextModel> SignInBySsoAsync(string upn)
        {
            return await Utility.Accounts.SignInBySsoAsync(upn);
        }

        /// <inheritdoc/>
        [LogBefore("create a password reset request for email '{email}'")]
        public async Task<AccountPasswordResetModel> CreatePasswordResetItem(string email)
        {
            // The same wrapping applies here: the reset item is created synchronously before the
            // task is returned.
            return await Task.FromResult(Utility.Accounts.CreatePasswordResetItem(email));
        }

        /// <inheritdoc/>
        [LogBefore("change the account password")]
        public async Task<AccountPasswordResetModel> ChangePassword(AccountNewPasswordModel model)
        {
            return await Task.FromResult(Utility.Accounts.ChangePassword(model));
        }

        /// <inheritdoc/>
        [LogBefore("get the MFA QR code image")]
        public byte[] GetMfaQrCodeBytes(string token)
        {
            // The token is passed through unchecked here and in the other MFA methods below.
            return Utility.Accounts.GetMfaQrCodeBytes(token);
        }

        /// <inheritdoc/>
        [LogBefore("build the MFA token for account #{accountId}")]
        public string BuildMfaToken(int accountId)
        {
            return Utility.Accounts.BuildMfaToken(accountId);
        }

        /// <inheritdoc/>
        [LogBefore("get the MFA QR code as base64")]
        public string GetMfaQrCode64(string token)
        {
            return Utility.Accounts.GetMfaQrCode64(token);
        }

        /// <inheritdoc/>
        [LogBefore("verify the MFA code")]
        public AccountModel VerifyMfaCode(string token, string code)
        {
            return Utility.Accounts.VerifyMfaCode(token, code);
        }

        /// <inheritdoc/>
        [LogBefore("send the MFA authentication code email to requestor IP '{requestorIp}'")]
        public void SendMfaAuthCodeEmail(string token, string requestorIp)
        {
            // This returns nothing, so a failure can reach the caller only as an exception thrown
            // by the utility.
            Utility.Accounts.SendMfaAuthCodeEmail(token, requestorIp);
        }

        /// <inheritdoc/>
        [LogBefore("send the MFA verification code email for account #{accountId}")]
        public void SendMfaVerificationCodeEmail(int accountId)
        {
            Utility.Accounts.SendMfaVerificationCodeEmail(accountId);
        }
    }
}
