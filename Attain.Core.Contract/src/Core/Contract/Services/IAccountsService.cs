/*
 * Declares account operations: sign-in by model or by single sign-on, proxy selection, avatar
 * retrieval, password reset and change, settings reads and multi-factor steps. BuildMfaToken
 * returns a string from an account id, and the QR code, code verification and auth-code email
 * members each take a string token. SendMfaVerificationCodeEmail is the one multi-factor email
 * member that takes an account id instead.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System;

namespace Attain.Core.Contract.Services
{
    public interface IAccountsService : ICoreService, IServiceWithCache
    {
        Task<string> ValidateUriAsync(DeviceSignInModel device, Uri uri);

        Task<bool> ValidateIdentityAsync(IdentityValidationModel identity, string token);

        /// <summary>
        /// The result is a tuple pairing the account model with a second string, so callers read
        /// both items.
        /// </summary>
        Task<(AccountModel, string)> SignInAsync(SignInModel account);

        bool IsMfaEnabled();
        bool IsMfaEmailEnabled();

        AccountSettingsModel GetSettings();

        /// <summary>
        /// ix defaults to null and size to 48; size is nullable, so a caller can also pass null.
        /// </summary>
        Task<HttpResponseMessage> GetAvatarAsync(string id, string ix = null, int? size = 48);

        /// <summary>
        /// Defaults are skip 0, take 50 and no keyword.
        /// </summary>
        Task<ICollection<IndItemModel>> GetAccessibleProxiesAsync(int skip = 0, int take = 50, string keyword = null);

        Task<AccountContextModel> SetProxyAsync(int id);

        Task<AccountContextModel> SignInBySsoAsync(string upn);

        Task<AccountPasswordResetModel> CreatePasswordResetItem(string email);

        Task<AccountPasswordResetModel> ChangePassword(AccountNewPasswordModel model);

        byte[] GetMfaQrCodeBytes(string token);

        string BuildMfaToken(int accountId);

        string GetMfaQrCode64(string token);

        AccountModel VerifyMfaCode(string token, string code);

        void SendMfaAuthCodeEmail(string token, string requestorIp);
        void SendMfaVerificationCodeEmail(int accountId);
    }
}
