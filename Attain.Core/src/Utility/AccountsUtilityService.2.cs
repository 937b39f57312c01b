/*
 * Runs account sign-in and its follow-up steps: account-wizard token checks, password and
 * single-sign-on authentication with failed-attempt lockout, expired-password and emailed-reset
 * password changes, proxying another individual, avatar lookup, and TOTP/HOTP multi-factor codes.
 * Steps that span requests pass a TokenSignInModel that EncodeTokenData serializes to JSON and
 * AES-encrypts with the configured shared key; a later call turns it back with DecodeTokenData.
 * SignIn checks lockout, authenticates through SSO, the SQL provider or both, then hands off to
 * PerformSignInStepTwo. That method either throws for an expired password, returns an MFA token,
 * or sets the account context and returns account data. Policy values are read from REFSetting on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Aspects;
using Attain.Contract.Exceptions;
using Attain.Contract.Misc;
using Attain.Contract.Models;
using Attain.Contract.Providers;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtpNet;
using QRCoder;

namespace Attain.Core.Utility
{
    [ServiceFilter]
    [ServiceExport(typeof(IAccountsUtilityService), typeof(IUtilityService))]
    public class AccountsUtilityService : UtilityService, IAccountsUtilityService
    {
        /// <summary>
        /// Provider factory behind the AttainSettings property, which goes through it on every
        /// access. The injected _attainSettings below is kept separately and supplies the token key
        /// and the instance name used in the QR code.
        /// </summary>
        private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
        private readonly AttainSettings _attainSettings;

        /// <summary>
        /// Not cached. SignIn reads SingleSignOn, UseAdfs and SSOAndSQLSignIn through this property
        /// several times in one call, and each read asks the provider again.
        /// </summary>
        private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

        private ExportFactory<IAuthenticationProviderFactory> _authenticationProviderFactory;
        /// <summary>
        /// Registry of authentication providers looked up by name. SignIn asks it for "AAD", "ADFS"
        /// or "SQL".
        /// </summary>
        private IAuthenticationProviderFactory Authentication => _authenticationProviderFactory.Value;

        public AccountsUtilityService(CoreDependencies coreDependencies, AttainSettings attainSettings, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory, ExportFactory<IAuthenticationProviderFactory> authenticationProviderFactory) : base(coreDependencies)
        {
            _attainSettings = attainSettings;
            _attainSettingsProviderFactory = attainSettingsProviderFactory;
            _authenticationProviderFactory = authenticationProviderFactory;
        }

        /// <summary>
        /// Runs the synchronous ValidateUri on the calling thread and wraps its result in a
        /// completed task. Exceptions surface when the task is awaited.
        /// </summary>
        public async Task<string> ValidateUriAsync(DeviceSignInModel device, Uri uri)
        {
            return await Task.FromResult(ValidateUri(device, uri));
        }

        [LogBefore("validate URI for the Account Wizard")]
        public string ValidateUri(DeviceSignInModel device, Uri uri)
        {
            // Precondition: the device needs a non-empty name and a DeviceType other than None, or
            // no token is issued.
            if (string.IsNullOrEmpty(device.Name) || device.DeviceType == Attain.Contract.Enums.DeviceType.None)
            {
                throw new AttainException("Invalid Account Wizard validation operation.");
            }
            // Id is -1 rather than an account id, and AccName carries the absolute URI instead of
            // a login. ValidateIdentity later compares only Name and Token from this payload with
            // the identity it is given.
            var tokenData = new TokenSignInModel { Id = -1, AccName = uri.AbsoluteUri, IssueTime = DateTime.UtcNow, Name = device.Name, Token = device.Token, DeviceType = device.DeviceType };
            return EncodeTokenData(tokenData);
        }

        public async Task<bool> ValidateIdentityAsync(IdentityValidationModel identity, string token)
        {
            return await Task.FromResult(ValidateIdentity(identity, token));
        }

        /// <summary>
        /// Checks a wizard request in two stages. First the token from ValidateUri must decrypt and
        /// match the caller's device name and token. Then the requested login must exist, be active
        /// and, unless Sole is set, hold the MultiAccount feature. Returns true or throws; it never
        /// returns false.
        /// </summary>
        [LogBefore("validate identity for the Account Wizard")]
        public bool ValidateIdentity(IdentityValidationModel identity, string token)
        {
            // Passes through an exception whose type is exactly AttainException, so its message
            // reaches the caller. Any other exception, including subclasses and a null argument,
            // becomes the generic wizard error with the original exception as the inner exception.
            Func<Exception, Exception> onError = ex => ex != null && ex.GetType() == typeof(AttainException) ? ex : new AttainException("Invalid Account Wizard validation operation.", ex);

            // Builds an AttainException whose Source carries a short code, so callers can tell
            // these failures apart from the generic one.
            Func<string, string, Exception> error = (message, source) => new AttainException(message) { Source = source };

            if (token == null)
            {
                throw onError(null);
            }
            try
            {
                // A token that cannot be decrypted or parsed throws here and is turned into the
                // generic message by onError. The mismatch exception below has exactly the
                // AttainException type, so its own message is kept.
                var tokenData = DecodeTokenData(token);
                if (string.IsNullOrEmpty(identity.Name) || identity.DeviceType == Attain.Contract.Enums.DeviceType.None ||
                    identity.Name != tokenData.Name || identity.Token != tokenData.Token)
                {
                    throw new AttainException("Invalid security information encoded in the token.");
                }
            }
            catch (Exception ex)
            {
                throw onError(ex);
            }
            try
            {
                // The identity is lowercased before lookup. A null Identity passes null to
                // SingleByAccName.
                var acc = Db.Set<CORAccount>().SingleByAccName(identity.Identity?.ToLower(), true);
                if (acc != null)
                {
                    if (!acc.Active)
                    {
                        throw error("The account is inactive.", "inactiveacc");
                    }
                    // When Sole is false, the account is being added next to others, so the
                    // license must include MultiAccount. This exception type has its own catch
                    // below and is not wrapped.
                    if (!identity.Sole && !Utility.Licenses.GetFeaturesForAccount(acc.Id).Contains(Attain.Contract.Enums.FeatureType.MultiAccount))
                    {
                        throw new AttainCustomerDataSyncException("The account cannot be added because it does not have the multi-account license.");
                    }
                }
                else
                {
                    // Uses the same "inactiveacc" source as the inactive case, so callers handle a
                    // missing and an inactive account the same way.
                    throw error("The Username does not exist in your SP Attain site. Please check the spelling.", "inactiveacc");
                }
            }
            catch (AttainCustomerDataSyncException)
            {
                // In case of multi account exception, pass the client exception down the stream.
                throw;
            }
            catch (Exception ex)
            {
                throw onError(ex);
            }
            return true;
        }

        public async Task<(AccountModel, string)> SignInAsync(SignInModel account)
        {
            // Async methods cannot have out parameters, so the message from SignIn is returned as
            // the second tuple element.
            return (await Task.FromResult(SignIn(account, out var message)), message);
        }

        /// <summary>
        /// Resolves an already authenticated UPN to an account without checking any password. It
        /// matches AccountIdentity.Identity first and then falls back to the account login. Both
        /// comparisons ignore case, and both require the identity and the account to be active.
        /// Returns null when neither matches.
        /// </summary>
        public async Task<AccountContextModel> SignInBySsoAsync(string upn)
        {
            var accIdentity = Db.Set<AccountIdentity>()
                .Include(i => i.Account)
                    .ThenInclude(a => a.Ind)
                        .ThenInclude(i => i.Status)
                .FirstOrDefault(i => i.Active && i.Account.Active && i.Identity.ToLower() == upn.ToLower());
            if (accIdentity == null)
            {
                accIdentity = Db.Set<AccountIdentity>()
                    .Include(i => i.Account)
                        .ThenInclude(a => a.Ind)
                            .ThenInclude(i => i.Status)
                    .FirstOrDefault(i => i.Active && i.Account.Active && i.Account.Login.ToLower() == upn.ToLower());
            }
            var acc = accIdentity?.Account;
            if (acc == null)
            {
                return null;
            }
            // Title and ShortTitle come from the individual when IndId > 0, otherwise from the
            // login. IndividualActive is false when there is no individual or no status.
            var retVal = new AccountContextModel { Id = acc.Id, Title = acc.IndId > 0 ? acc.Ind.GetIndTitle() : acc.Login, ShortTitle = acc.IndId > 0 ? acc.Ind.GetIndShortTitle() : acc.Login, Name = acc.Login, IndividualId = acc.IndId ?? 0, IndividualFirstName = acc.Ind?.FirstName ?? acc.Login, IndividualActive = acc.Ind?.Status?.Open ?? false, RoleId = acc.RoleId, UniqueId = acc.UniqueId };
            // Stores the context through AccountContext.Service, the same two calls
            // PrepareAccountData makes after a password or MFA sign-in.
            AccountContext.Service.Set(retVal);
            AccountContext.Service.TrySetRemoteRequestMetadata();
            return await Task.FromResult(retVal);
        }

        [LogBefore("sign in user account")]
        public AccountModel SignIn(SignInModel account, out string message)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }
            // Trimmed once here. Every later lookup, the provider calls and the log lines all use
            // the trimmed name.
            account.AccName = account.AccName?.Trim();

            message = null;

            CORAccount acc = null;
            AccountIdentity accIdentity = null;
            bool needsSqlPasswordCheck = false;
            // Lockout settings are read once per call. UpdateLogonData reads its own copies when
            // it records the outcome.
            bool enforceFailedSignInLimit = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforceFailedSignInLimit);
            int failedSignInAttemptsLimit = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInAttemptsLimit);
            int failedSignInLockoutDuration = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInLockoutDuration);

            acc = Db.Set<CORAccount>().SingleByAccName(account.AccName?.ToLower());
            // A permanent lockout only blocks sign-in while enforcement is switched on. Turning
            // AccEnforceFailedSignInLimit off lets such accounts in again without clearing the
            // flag.
            if (acc != null && acc.PermanentLockout && enforceFailedSignInLimit)
            {
                throw new AttainException($"Account is locked out due to {failedSignInAttemptsLimit} invalid logon attempts. Please contact the administrator.");
            }
            // Temporary lockout, measured with local time to match what UpdateLogonData writes.
            // Example: duration 15 and a lockout started 10.2 minutes ago gives 10.2 < 15, so
            // sign-in throws "try again in 5 minutes" (Ceiling of 4.8). LockoutStartTime is not
            // cleared when the lockout expires; only a successful sign-in clears it.
            if (acc != null && acc.LockoutStartTime != null && enforceFailedSignInLimit)
            {
                var elapsedMin = DateTime.Now.Subtract(acc.LockoutStartTime.Value).TotalMinutes;
                if (elapsedMin < failedSignInLockoutDuration)
                {
                    throw new AttainException($"Account is locked out due to {failedSignInAttemptsLimit} invalid logon attempts. Please try again in {Math.Ceiling(failedSignInLockoutDuration - DateTime.Now.Subtract(acc.LockoutStartTime.Value).TotalMinutes)} minutes.");
                }
            } 
            // SSO is tried unless the caller forces SQL. ForceSql is handled in the else branch.
            if (AttainSettings.Authentication.SingleSignOn && !account.ForceSql)
            {
                new Func<string>(() =>
                {
                    if (AttainSettings.Authentication.SingleSignOn && !AttainSettings.Authentication.UseAdfs)
                    {
                        return account.AccName;
                    }
                    string accName = null;
                    string upn = account.AccName?.ToLower() ?? "";
                    if (upn.Contains("\\") && !upn.Contains("@"))
                    {
                        accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Identity.ToLower() == upn);
                        acc = accIdentity?.Account;
                        accName = accIdentity?.Account?.Login;
                    }
                    else
                    {
                        accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Identity.ToLower() == upn);
                        if (accIdentity == null)
                        {
                            accIdentity = Db.Set<AccountIdentity>()
                                .Include(i => i.Account.Ind)
                                .FirstOrDefault(i => i.Account.Login.ToLower() == upn.ToLower());
                        }
                        acc = accIdentity?.Account;
                        accName = accIdentity?.Account?.Login;
                    }
                    return accName ?? upn;
                })();
                // try to sign in with SSO authentication (AAD or ADFS)
                var authenticationProviderName = AttainSettings.Authentication?.UseAdfs == false ? "AAD" : "ADFS";
                var authProvider = Authentication.TryGet(authenticationProviderName);
                // If TryGet returns no provider, authenticated stays null. That is not true, so
                // the call falls through to the SQL fallback or the failure branch exactly as a
                // rejected password would.
                bool? authenticated = authProvider?.Authenticate(account.AccName, account.AccPassword, out message);
                if (authenticated == true)
                {
                    string upn = account.AccName;
                    // Always the case under AAD, because the lookup lambda returned early. Under
                    // ADFS it is the case only when no identity matched before authentication.
                    if (accIdentity == null)
                    {
                        accIdentity = Db.Set<AccountIdentity>()
                            .Include(i => i.Account.Ind)
                            .FirstOrDefault(i => i.Identity.ToLower() == upn.ToLower());
                        acc = accIdentity?.Account;
                    }
                    // Throws when the identity is missing or inactive, or its account is inactive.
                    // The provider's success alone is not enough to sign in.
                    ValidateIdentityAndAccount(upn, accIdentity);
                } else if (AttainSettings.Authentication.SSOAndSQLSignIn)
                {
                    // Mixed mode: the SSO attempt failed, so the account is looked up by login to
                    // decide whether a SQL password check is allowed.
                    string upn = account.AccName ?? "";
                    accIdentity = Db.Set<AccountIdentity>()
                        .Include(i => i.Account.Ind)
                        .FirstOrDefault(i => i.Active && i.Account.Active && i.Account.Login.ToLower() == upn.ToLower());
                    if (accIdentity?.Exclusive == true)
                    {
                        // The account has an exclusive SSO identity. Fall back to SQL would let the account
                        // bypass its identity binding, so we intentionally fail fast here.
                        Log.Info($"Sign in failed. Reason: identity is set to exclusive and authentication failed ({authenticationProviderName}). i='{account.AccName}'.");
                        message = "User authentication failed.";
                        return null;
                    }
                    needsSqlPasswordCheck = true;
                } else
                {
                    // Records the failure against whatever account the lookups left in acc.
                    // UpdateLogonData ignores a null acc.
                    Log.Info($"Sign in failed. Reason: invalid account name or password ({authenticationProviderName}). u='{account.AccName}'.");
                    UpdateLogonData(acc, false);
                    message = "Invalid account name or password.";
                    return null;
                }
            } else
            {
                // With SSO on, a forced SQL sign-in is refused for any login that has an active,
                // exclusive identity on an active account. The "ssoexclusive" source lets the
                // client show the specific reason.
                if (account.ForceSql && AttainSettings.Authentication.SingleSignOn)
                {
                    string upn = account.AccName?.ToLower() ?? "";
                    if (Db.Set<AccountIdentity>().Any(i => i.Active && i.Account.Active && i.Account.Login.ToLower() == upn && i.Exclusive))
                    {
                        Log.Info($"Sign in failed. Reason: account is restricted to its exclusive SSO identity; password sign-in not allowed. u='{account.AccName}'.");
                        throw new AttainException("This account is configured to sign in with single sign-on only. Password sign-in is not allowed for it.") { Source = "ssoexclusive" };
                    }
                }
                needsSqlPasswordCheck = true;
            }

            // attempt sign with attain username and password
            if (needsSqlPasswordCheck)
            {
                // The SQL provider sets message in both outcomes. On success the account is
                // reloaded by login because the SSO lookups above may have replaced or cleared
                // acc.
                if (Authentication.Get("SQL").Authenticate(account.AccName, account.AccPassword, out message))
                {
                    acc = Db.Set<CORAccount>().SingleByAccName(account.AccName?.ToLower());
                }
                else
                {
                    Log.Info($"Sign in failed. Reason: invalid account name or password (SQL). u='{account.AccName}'.");
                    // message stays as the SQL provider set it; only the SSO failure branch writes
                    // its own text.
                    UpdateLogonData(acc, false);
                    return null;
                }
            }
            AccountModel retVal = null;
            try
            {
                // needsSqlPasswordCheck becomes isLocalPassword, so temporary or expired passwords
                // block only SQL sign-ins. SSO sign-ins skip that check.
                retVal = PerformSignInStepTwo(acc, account, needsSqlPasswordCheck);
            }
            catch (PasswordExpiredException)
            {
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Checks run in order: identity found, identity active, account active. Each failure logs
        /// a warning and throws with source "inactiveacc". accIdentity.Account must already be
        /// loaded, which the Include calls in SignIn ensure.
        /// </summary>
        private void ValidateIdentityAndAccount(string upn, AccountIdentity accIdentity)
        {
            var authenticationProviderName = AttainSettings.Authentication.UseAdfs == false ? "AAD" : "ADFS";
            // Perform AAD identity check
            if (accIdentity == null)
            {
                // AAD identity not found
                Log.Warning($"Sign in failed. Reason: identity does not exist ({authenticationProviderName}). upn='{upn?.ToLower()}'.");
                throw new AttainException("The account does not exist.") { Source = "inactiveacc" };
            }
            if (!accIdentity.Active)
            {
                // AAD identity is inactive
                Log.Warning($"Sign in failed. Reason: identity is inactive ({authenticationProviderName}). i='{accIdentity.Identity}'.");
                throw new AttainException("The identity is inactive.") { Source = "inactiveacc" };
            }
            var acc = accIdentity.Account;
            if (!acc.Active)
            {
                // AD account is inactive
                Log.Warning($"Sign in failed. Reason: account is inactive ({authenticationProviderName}). a='{acc.Login}'.");
                throw new AttainException("The account is inactive.") { Source = "inactiveacc" };
            }
        }

        private AccountModel PerformSignInStepTwo(CORAccount acc, DeviceSignInModel account, bool isLocalPassword)
        {
            // aad authentication or sql authentication are OK
            UpdateLogonData(acc, true);

            AccountModel retVal;
            // Example: a SQL sign-in where PasswordExpire is earlier than UtcNow. It throws with
            // an encrypted identity token, which ChangePasswordExpired accepts, and with the GUID
            // of a fresh or extended reset row. PasswordTemporary alone triggers the same path.
            if (isLocalPassword &&
                (acc.PasswordTemporary || (acc.PasswordExpire != null && acc.PasswordExpire < DateTime.UtcNow)))
            {
                var tokenData = PrepareTokenData(acc, account);
                string identity = EncodeTokenData(tokenData);
                string correlationId = CreatePasswordResetItemInternal(acc.Id).Guid;
                throw new PasswordExpiredException("Password expired.") { Source = "requirepwd", Identity = identity, CorrelationIdentifier = correlationId };
            }
            var mfaEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEnabled);
            // With MFA on, only AccId, RequiredUpdate and an identity token are returned, and the
            // account context is not set. Full data and context come later from VerifyMfaCode once
            // a code checks out.
            if (mfaEnabled)
            {
                retVal = new AccountModel { AccId = acc.Id };
            }
            else
            {
                retVal = PrepareAccountData(acc, account);
            }
            if (mfaEnabled)
            {
                var tokenData = PrepareTokenData(acc, account);
                // True when the authenticator app is mandatory and this account has not configured
                // it yet. The client then needs the QR-code setup step.
                retVal.RequiredUpdate = this.IsMfaAuthenticatorAppRequiredForAccount(acc);
                retVal.Identity = EncodeTokenData(tokenData);
            }
            return retVal;
        }

        private bool IsMfaAuthenticatorAppRequiredForAccount(CORAccount acc)
        {
            return IsMfaAuthenticatorAppRequiredForAccount(Db, acc);
        }

        /// <summary>
        /// Static so it can be called with any context. App MFA on and email MFA off gives
        /// !MfaConfigured. Every other combination gives false. Example: app on and email on gives
        /// false, because an emailed code can stand in for the app.
        /// </summary>
        internal static bool IsMfaAuthenticatorAppRequiredForAccount(AttainDbContext db, CORAccount acc)
        {
            var mfaEnabled = db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaAppEnabled);
            if (mfaEnabled)
            {
                var mfaEmailEnabled = db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEmailEnabled);
                if (!mfaEmailEnabled)
                {
                    return !acc.MfaConfigured;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing for a null account or when enforcement is off, and in those cases nothing
        /// is saved. Success clears the counters and the temporary lockout but not
        /// PermanentLockout. A failure inside the window adds one and locks when the count reaches
        /// the limit; otherwise the count restarts at 1.
        /// </summary>
        private void UpdateLogonData(CORAccount acc, bool loginSuccess)
        {
            if (acc != null)
            {
                bool enforceFailedSignInLimit = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforceFailedSignInLimit);
                int failedSignInAttemptsLimit = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInAttemptsLimit);
                int failedSignInAttemptsWindow = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInAttemptsWindow);
                bool failedSignInPermanentLockout = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccFailedSignInPermanentLockout);
                if (enforceFailedSignInLimit)
                {
                    if (loginSuccess)
                    {
                        acc.FailedSignInAttemptTime = null;
                        acc.FailedSignInAttempts = 0;
                        acc.LockoutStartTime = null;
                    }
                    else
                    {
                        // The window is measured from FailedSignInAttemptTime, which is set only
                        // when a new series starts. Example: limit 3, window 10 and failures at
                        // minutes 0, 2 and 5 give counts 1, 2 and 3, and the lockout starts at
                        // minute 5. A failure at minute 11 starts over at 1. The first failure of
                        // a series is never compared with the limit.
                        if (acc.FailedSignInAttemptTime != null && DateTime.Now.Subtract(acc.FailedSignInAttemptTime.Value).TotalMinutes <= failedSignInAttemptsWindow)
                        {
                            acc.FailedSignInAttempts++;
                            if (acc.FailedSignInAttempts >= failedSignInAttemptsLimit)
                            {
                                acc.LockoutStartTime = DateTime.Now;
                                if (failedSignInPermanentLockout)
                                {
                                    acc.PermanentLockout = true;
                                }
                            }
                        }
                        else
                        {
                            acc.FailedSignInAttempts = 1;
                            acc.FailedSignInAttemptTime = DateTime.Now;
                        }
                    }
                    // SaveChanges on the shared context also writes any other pending changes
                    // tracked by Db.
                    Db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Final step of every completed sign-in. It sets the account context, links the signing-in
        /// device to the account, and returns the secure account model with its licenses.
        /// </summary>
        private AccountModel PrepareAccountData(CORAccount acc, DeviceSignInModel deviceSignIn)
        {
            var retVal = new AccountContextModel { Id = acc.Id, Title = acc.IndId > 0 ? acc.Ind.GetIndTitle() : acc.Login, ShortTitle = acc.IndId > 0 ? acc.Ind.GetIndShortTitle() : acc.Login, Name = acc.Login, IndividualId = acc.IndId ?? 0, IndividualFirstName = acc.Ind?.FirstName ?? acc.Login, IndividualActive = acc.Ind?.Status?.Open ?? false, RoleId = acc.RoleId, UniqueId = acc.UniqueId };
            AccountContext.Service.Set(retVal);
            AccountContext.Service.TrySetRemoteRequestMetadata();

            // A device token is linked at most once per account. An unknown token creates a
            // SYSDevice with the request's type. A known token reuses its row and keeps the stored
            // type. The new device and the link are saved together.
            if (!string.IsNullOrWhiteSpace(deviceSignIn?.Token))
            {
                var deviceExists = Db.Set<CORAccountToDevice>().Any(x => x.AccountId == acc.Id && x.Device.Token == deviceSignIn.Token);
                if (!deviceExists)
                {
                    var device = Db.Set<SYSDevice>().FirstOrDefault(x => x.Token == deviceSignIn.Token);
                    if (device == null)
                    {
                        device = Db.Set<SYSDevice>().Add(new SYSDevice { Token = deviceSignIn.Token, Type = deviceSignIn.DeviceType }).Entity;
                    }
                    Db.Set<CORAccountToDevice>().Add(new CORAccountToDevice { Device = device, AccountId = acc.Id });
                    Db.SaveChanges();
                }
            }

            var accountModel = acc.ToModelSecure();
            // Licenses are loaded with their LicenseToFeature rows before mapping, and ToItemModel
            // runs on the loaded list.
            var accountLicenses = Db.Set<CORAccountToLicense>().Include(l => l.License).ThenInclude(l => l.LicenseToFeature).Where(l => l.AccountId == acc.Id).ToList();
            accountModel.Licenses = accountLicenses.Select(l => l.License.ToItemModel(Db)).ToList();
            
            return accountModel;
        }

        /// <summary>
        /// Keeps one reset row per account. An existing row keeps its Guid, so a link already sent
        /// stays valid, and its expiry moves to one month from now.
        /// </summary>
        private SYSPasswordReset CreatePasswordResetItemInternal(int accountId)
        {
            var item = Db.Set<SYSPasswordReset>().FirstOrDefault(x => x.AccountId == accountId);
            if (item == null)
            {
                item = Db.Set<SYSPasswordReset>().Add(new SYSPasswordReset { AccountId = accountId, Guid = Guid.NewGuid().ToString(), Expires = DateTime.UtcNow.AddMonths(1) }).Entity;
            }
            else
            {
                item.Expires = DateTime.UtcNow.AddMonths(1);
            }
            Db.SaveChanges();
            return item;
        }

        public async Task<HttpResponseMessage> GetAvatarAsync(string id, string ix = null, int? size = 48)
        {
            return await Task.FromResult(GetAvatar(id, ix, size));
        }

        [LogBefore("to get an avatar for account #{id} with ix '{ix}' and size '{size}'")]
        public HttpResponseMessage GetAvatar(string id, string ix = null, int? size = 48)
        {
            // Any lookup that yields nothing falls back to a generated default avatar. A null size
            // becomes 48.
            HttpResponseMessage retVal = GetAvatarInternal(id, ix, size);
            if (retVal == null)
            {
                retVal = AvatarHelper.GenerateDefaultAvatarResponse(ix, size ?? 48);
            }
            return retVal;
        }

        /// <summary>
        /// Returns null, never throws, so GetAvatar can fall back. id must parse as an individual
        /// id. The first ActiveDirectory identity of an account for that individual is looked up
        /// through AvatarHelper.GetUser. The first entry of "value" supplies the id for
        /// GetUserPhoto. An empty "value" array makes d[0] throw, which the catch turns into null.
        /// </summary>
        private HttpResponseMessage GetAvatarInternal(string id, string ix = null, int? size = 48)
        {
            int individualId;
            if (!int.TryParse(id, out individualId))
            {
                return null; // not AAD
            }
            var identity = Db.Set<AccountIdentity>().FirstOrDefault(i => i.Account.IndId == individualId && i.Authenticator.Authentication == Attain.Contract.Enums.AuthenticationType.ActiveDirectory);
            if (string.IsNullOrEmpty(identity?.Identity))
            {
                return null; // no AAD identity found
            }
            try
            {
                JToken d = ((JObject)AvatarHelper.GetUser(identity?.Identity))?.GetValue("value");
                string uid = d != null ? (string)d[0]["id"] : null;
                return uid != null ? AvatarHelper.GetUserPhoto(uid, ix, size) : null;
            }
            catch
            {
                return null;
            }
        }

        [LogBefore("get accessible proxy individuals (skip='{skip}', take='{take}', keyword='{keyword}').")]
        public ICollection<IndItemModel> GetAccessibleProxies(int skip = 0, int take = 50, string keyword = null)
        {
            // The keyword is split on single spaces, and every word must occur in "First Preferred
            // Last". Example: "ann smi" keeps only individuals whose joined name contains both
            // "ann" and "smi".
            var words = string.IsNullOrWhiteSpace(keyword) ? new List<string>() : keyword.Trim().Split(' ').ToList();
            var noKeyword = words.Count == 0;
            var accessibleProxiesQuery = AccessibleProxiesQuery();
            // Filtering, sorting by last then first name, and paging run in the query. The rows
            // are loaded before ToItemModel maps them.
            return accessibleProxiesQuery
                .Include(x => x.ItemType)
                .Distinct()
                .Where(x => noKeyword || words.All(w => (x.FirstName + " " + x.PreferredName + " " + x.LastName).Contains(w)))
                .OrderBy(x => x.LastName).ThenBy(x => x.FirstName)
                .Skip(skip).Take(take)
                .ToList()
                .Select(x => x.ToItemModel())
                .ToList();
        }

        [LogBefore("check whether the account has any accessible proxy individuals.")]
        public bool HasAccessibleProxies()
        {
            return AccessibleProxiesQuery().Any();
        }

        /// <summary>
        /// Builds the proxy candidate set from the non-proxy account, so the list does not change
        /// while proxying. Admins get every open individual. Others get their direct proxies, plus
        /// the inheritance children (Child or Both) of proxies with Further reports access. Their
        /// own individual and closed individuals are excluded. Individuals without any account are
        /// kept only with the proxy feature.
        /// </summary>
        private IQueryable<CORInd> AccessibleProxiesQuery()
        {
            var account = AccountContext.Current;
            // Use the account if the it is not a proxy, otherwise use the non proxy account.
            var account2 = account.IsProxy ? account.NonProxyAccount : account;
            var indId = account2.IndividualId;
            if (account2.IsAdmin)
            {
                return Db.Set<CORInd>().Where(x => x.Status.Open);
            }
            var canProxyNoAcc = AccountContext.Service.OriginalAccountHasFeature(Attain.Contract.Enums.FeatureType.ProxyRossumAccounts);
            // Loaded into a list first so the Contains in the union below is applied to known ids.
            var proxyWithReports = Db.Set<IndProxy>().Where(x => x.IndId == indId && x.Reports == Attain.Contract.Enums.ProxyReportsAccess.Further).Select(x => x.ProxyIndId).ToList();
            var allProxies = Db.Set<IndProxy>().Where(x => x.IndId == indId).Select(x => x.ProxyInd)
                .Union(Db.Set<CORIndToIndInheritance>().Where(x => proxyWithReports.Contains(x.Ind1Id) && (x.Direction == CORIndToIndInheritance.LinkDirections.Child || x.Direction == CORIndToIndInheritance.LinkDirections.Both)).Select(x => x.Ind2));
            // The GroupJoin pairs each candidate with its accounts only to test whether any exist;
            // it does not check whether those accounts are active.
            return allProxies.GroupJoin(Db.Set<CORAccount>(), ind => (int?)ind.Id, a => a.IndId, (ind, accounts) => new { ind, accounts })
                .Where(x => x.ind.Id != indId && x.ind.Status.Open && (canProxyNoAcc || x.accounts.Any()))
                .Select(x => x.ind);
        }

        [LogBefore("get accessible proxy individuals asynchronously (skip='{skip}', take='{take}', keyword='{keyword}').")]
        public async Task<ICollection<IndItemModel>> GetAccessibleProxiesAsync(int skip = 0, int take = 50, string keyword = null)
        {
            return await Task.FromResult(GetAccessibleProxies(skip, take, keyword));
        }

        [LogBefore("set proxy to individual #{id}.")]
        public AccountContextModel SetProxy(int id)
        {
            // Works on a copy of the current context. Nothing is stored until
            // AccountContext.Service.Set, so a thrown check leaves the active context unchanged.
            var acc = new AccountContextModel();
            acc.CopyProperties(AccountContext.Service.Get());
            var canProxyNoAcc = AccountContext.Service.OriginalAccountHasFeature(Attain.Contract.Enums.FeatureType.ProxyRossumAccounts);
            // Id 0 returns to the non-proxy account. When there is none, the copy is returned
            // unchanged and nothing is set.
            if (id == 0)
            {
                var nonproxyAcc = acc.NonProxyAccount;
                if (nonproxyAcc != null)
                {
                    AccountContext.Service.Set(nonproxyAcc);
                    acc = nonproxyAcc;
                }
            }
            else
            {
                // the non proxied account
                var baseAccount = acc.IsProxy ? acc.NonProxyAccount : acc;
                // the proxied individual
                var ind = Db.Set<CORInd>().Include(x => x.Status).FirstOrDefault(x => x.Id == id) ?? throw new AttainException("Individual not found.");
                if (!ind.Status.Open)
                {
                    throw new AttainException("Cannot proxy an inactive individual.");
                }
                // Applies the same rules as the proxy list, so an id not offered by
                // GetAccessibleProxies is refused here.
                if (!AccessibleProxiesQuery().Any(x => x.Id == id))
                {
                    throw new AttainException("You cannot proxy this individual.");
                }
                // The nested account is always the original non-proxy one. Switching from one
                // proxy to another therefore does not chain proxies inside each other.
                var newBaseAccount = new AccountContextModel();
                newBaseAccount.CopyProperties(baseAccount);
                acc.NonProxyAccount = newBaseAccount;
                acc.Title = ind.GetIndTitle();
                acc.ShortTitle = ind.GetIndShortTitle();
                acc.IndividualId = ind.Id;
                acc.IndividualFirstName = ind.FirstName;
                acc.IndividualActive = ind.Status.Open;
                // The first active account of the individual supplies Id, Name and RoleId. Fields
                // not set here, such as UniqueId, keep the base account's values.
                var account = Db.Set<CORAccount>().FirstOrDefault(x => x.IndId == id && x.Active);
                if (account != null)
                {
                    acc.Id = account.Id;
                    acc.Name = account.Login;
                    acc.RoleId = account.RoleId;
                } else if (canProxyNoAcc)
                {
                    // no account
                    acc.Id = 0;
                    acc.Name = null;
                    acc.RoleId = 0;
                } else
                {
                    throw new AttainException("You cannot proxy an individual with no associated account.");
                }
                AccountContext.Service.Set(acc);
            }
            return acc;
        }

        [LogBefore("create a password reset request for email '{email}'")]
        public AccountPasswordResetModel CreatePasswordResetItem(string email)
        {
            // Validate
            string baseAccEmail = email.Trim().ToLower();
            int accId = ValidateAccountByEmail(baseAccEmail);
            SYSPasswordReset pwd = CreatePasswordResetItemInternal(accId);

            return new AccountPasswordResetModel { AccId = accId, Email = baseAccEmail, Token = pwd.Guid };
        }

        /// <summary>
        /// Returns 0 for a blank, unknown or inactive login when throwException is false. Otherwise
        /// that case throws.
        /// </summary>
        public int ValidateAccountByEmail(string email, bool throwException = true)
        {
            int accId = 0;
            if (!string.IsNullOrWhiteSpace(email))
            {
                // Validate if email is an account
                string lgn = email.Trim();
                var baseAcc = Db.Set<CORAccount>().FirstOrDefault(x => x.Login == lgn && x.Active);
                if (baseAcc != null)
                {
                    accId = baseAcc.Id;
                }
            }
            if (accId == 0 && throwException)
            {
                throw new AttainException("The account does not exist or is inactive.");
            }
            return accId;
        }

        [LogBefore("change the account password for {model.Email}")]
        public AccountPasswordResetModel ChangePassword(AccountNewPasswordModel model)
        {
            // Check model validity
            model.Validate();

            // Two modes. Without UseEmail, the caller proves identity with the token from
            // PasswordExpiredException plus the old password. With UseEmail, the reset GUID and
            // the matching login are the proof.
            if (!model.UseEmail)
            {
                // If the password is expired there is no reset request; the identity token from sign in is used instead.
                return ChangePasswordExpired(model);
            }

            // Get Item
            SYSPasswordReset pwd = Db.Set<SYSPasswordReset>()
                .Include(x => x.Account)
                .FirstOrDefault(x => x.Guid == model.Guid)
                ?? throw new AttainException("There is no password change request for the given email address.");
            if (DateTime.UtcNow > pwd.Expires)
            {
                throw new AttainException("Your password reset request expired. Please generate new request.");
            }
            if (!pwd.Account.Active)
            {
                throw new AttainException("Your account is inactive.");
            }
            // An unknown GUID and a GUID for another login give the same message, so the response
            // does not reveal which one failed.
            if (pwd.Account.Login.ToLower() != model.Email.Trim().ToLower())
            {
                throw new AttainException("There is no password change request for the given email address.");
            }
            // Validate new password
            model.ValidatePassword(pwd.AccountId, GetMinAccountPassword(), EnforcePasswordComplexity(), ValidatePasswordReuse);
            var acc = pwd.Account;
            int accId = acc.Id;
            acc.Password = PasswordHash.CreateHash(model.NewPassword);
            acc.PasswordTemporary = false;
            acc.PasswordExpire = GetNextPasswordExpireDate();
            // Removing the row makes the reset GUID single-use. The new hash, the cleared
            // temporary flag, the new expiry and the removal are all saved together.
            Db.Set<SYSPasswordReset>().Remove(pwd);
            Db.SaveChanges();
            return new AccountPasswordResetModel { AccId = accId, Email = acc.Login };
        }

        private AccountPasswordResetModel ChangePasswordExpired(AccountNewPasswordModel model)
        {
            TokenSignInModel tokenData;
            if (string.IsNullOrEmpty(model.IdentityToken))
            {
                throw new AttainException("Invalid request.");
            }
            try
            {
                // An undecryptable or malformed token becomes a "sign in again" error rather than
                // exposing the decryption failure.
                tokenData = DecodeTokenData(model.IdentityToken);
            }
            catch
            {
                throw new AttainException("Invalid or expired session. Please sign in again.");
            }
            var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.Id == tokenData.Id) ?? throw new AttainException("Account not found.");
            if (!acc.Active)
            {
                throw new AttainException("Your account is inactive.");
            }
            // The old password is still required even though the token proves a recent sign-in.
            if (!PasswordHash.ValidatePassword(model.OldPassword, acc.Password))
            {
                throw new AttainException("The old password is invalid.");
            }
            // Validate new password
            model.ValidatePassword(acc.Id, GetMinAccountPassword(), EnforcePasswordComplexity(), ValidatePasswordReuse);
            // Change the password here
            acc.Password = PasswordHash.CreateHash(model.NewPassword);
            acc.PasswordTemporary = false;
            acc.PasswordExpire = GetNextPasswordExpireDate();
            Db.SaveChanges();
            return new AccountPasswordResetModel { AccId = acc.Id, Email = acc.Login };
        }
        
        public DateTime? GetNextPasswordExpireDate()
        {
            return GetNextPasswordExpireDate(DateTime.UtcNow);
        }

        /// <summary>
        /// Example: AccEnforcePasswordChangeDays 90 gives since plus 90 days. Null, 0 or a negative
        /// value gives null, meaning the password does not expire.
        /// </summary>
        public DateTime? GetNextPasswordExpireDate(DateTime since)
        {
            var reqAccPwdExpire = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccEnforcePasswordChangeDays);
            if (reqAccPwdExpire == null || reqAccPwdExpire <= 0)
            {
                return null;
            }
            return since.AddDays(reqAccPwdExpire.Value);
        }

        public int GetMinAccountPassword()
        {
            // A missing setting means no minimum length, reported as 0.
            var setting = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccMinPasswordLength);
            return setting ?? 0;
        }

        public bool EnforcePasswordComplexity()
        {
            return Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforcePasswordComplexity);
        }

        /// <summary>
        /// A null or 0 policy accepts any password. Otherwise the policy value is passed to
        /// GetPasswordHashes, and a match against any returned hash rejects the new password.
        /// Errors are logged and also reject it, so a failure never lets a password through. The
        /// signature fits the callback taken by ValidatePassword.
        /// </summary>
        public bool ValidatePasswordReuse(int accId, string value, out string message)
        {
            message = string.Empty;
            var enforce = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccEnforcePasswordReusePolicy);
            if (enforce != null && enforce != 0)
            {
                try
                {
                    var pwdHashes = Db.Set<CORAccountHistory>().GetPasswordHashes(accId, enforce.Value);
                    if (pwdHashes.Any(h => PasswordHash.ValidatePassword(value, h.Password)))
                    {
                        message = "You have used this password before. Please provide a new password.";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error validating password reuse policy for account {accId}.", ex);
                    message = "There is a technical issue validating your password.";
                    return false;
                }
            }
            return true;
        }

        [LogBefore("generate MFA QR code bytes for 2FA token")]
        public byte[] GetMfaQrCodeBytes(string token)
        {
            return GenerateMfaQrCodeBytes(token);
        }

        [LogBefore("generate MFA QR code (Base64) for 2FA token")]
        public string GetMfaQrCode64(string token)
        {
            var qrCodeAsPngByteArr = GenerateMfaQrCodeBytes(token);
            // Returns a data URI that can be placed directly in an img src.
            return "data:image/png;base64," + Convert.ToBase64String(qrCodeAsPngByteArr);
        }

        [LogBefore("build 2FA token for account #{accountId}")]
        public string BuildMfaToken(int accountId)
        {
            // Builds an MFA token with no device data, for starting MFA setup outside the sign-in
            // flow.
            var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.Id == accountId)
                ?? throw new AttainException("Account not found.");
            var tokenData = PrepareTokenData(acc, null);
            return EncodeTokenData(tokenData);
        }

        /// <summary>
        /// On first use it creates a random 20-byte secret, Base32-encodes it and saves it, so
        /// later calls encode the same secret and an enrolled app keeps working. The algorithm
        /// setting is cast here to the QRCoder enum and in VerifyMfaCode to OtpHashMode, so the
        /// number must mean the same algorithm in both.
        /// </summary>
        private byte[] GenerateMfaQrCodeBytes(string token)
        {
            var tokenData = DecodeTokenData(token);
            var acc = Db.Set<CORAccount>().Include(a => a.Ind).FirstOrDefault(a => a.Id == tokenData.Id)
                ?? throw new AttainException("Account not found.");
            var mfaAlgorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            var mfaAppTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAppCodeTimeout);
            var mfaAlgEnum = (QRCoder.PayloadGenerator.OneTimePassword.OneTimePasswordAuthAlgorithm)mfaAlgorithm;
            var instance = "SP Attain (" + (_attainSettings.Instance ?? "attain") + ")";
            if (string.IsNullOrEmpty(acc.MfaSecret))
            {
                acc.MfaSecret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
                Db.SaveChanges();
            }
            var mfaPayload = new QRCoder.PayloadGenerator.OneTimePassword()
            {
                Secret = acc.MfaSecret,
                Issuer = instance,
                Label = acc.Login,
                Type = QRCoder.PayloadGenerator.OneTimePassword.OneTimePasswordAuthType.TOTP,
                AuthAlgorithm = mfaAlgEnum,
                Period = mfaAppTimeout
            };
            string mfaUri = $"{mfaPayload}&algorithm={mfaAlgEnum}";
            if (mfaAppTimeout == 30)
            {
                mfaUri += "&period=30";
            }
            var qrGenerator = new QRCodeGenerator();
            // Error-correction level Q, rendered as a PNG with 5 pixels per module.
            var qrCodeData = qrGenerator.CreateQrCode(mfaUri, QRCodeGenerator.ECCLevel.Q);
            var qrCode = new QRCoder.PngByteQRCode(qrCodeData);
            var qrCodeAsPngByteArr = qrCode.GetGraphic(5);
            return qrCodeAsPngByteArr;
        }

        [LogBefore("verify MFA code for 2FA token")]
        public AccountModel VerifyMfaCode(string token, string code)
        {
            var tokenData = DecodeTokenData(token);
            var acc = Db.Set<CORAccount>().Include(a => a.Ind).ThenInclude(i => i.Status).FirstOrDefault(a => a.Id == tokenData.Id)
                ?? throw new AttainException("Account not found.");
            var mfaSecretRaw = Base32Encoding.ToBytes(acc.MfaSecret ?? "mfaplaceholder");
            var mfaAlgorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            var mfaAppTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAppCodeTimeout);
            var mfaHashMode = (OtpHashMode)mfaAlgorithm;
            var otp = new Totp(mfaSecretRaw, mfaAppTimeout, mfaHashMode, 6);
            bool result = otp.VerifyTotp(DateTime.UtcNow, code, out long tmp);
            bool mfaEmail = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEmailEnabled);
            if (!result && mfaEmail)
            {
                // verify if it's email MFA code
                if (acc.MfaAttemptTime != null)
                {
                    int mfaEmailTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaEmailCodeTimeout);
                    // The emailed code is valid only within the timeout. Example: timeout 300 and
                    // a code sent at time T is accepted until T plus 300 seconds.
                    if (acc.MfaAttemptTime.Value.AddSeconds(mfaEmailTimeout) > DateTime.UtcNow)
                    {
                        var hotp = new Hotp(mfaSecretRaw, mfaHashMode, 6);
                        result = hotp.VerifyHotp(code, acc.MfaAttemptTime.Value.Ticks);
                    }
                }
            }
            if (!result)
            {
                return null;
            }
            // A successful code from a user who still had to set up the app counts as completing
            // setup, so RequiredUpdate is no longer set for this account.
            if (this.IsMfaAuthenticatorAppRequiredForAccount(acc))
            {
                acc.MfaConfigured = true;
                Db.SaveChanges();
            }
            // Only here does an MFA sign-in get full account data and a set account context.
            return PrepareAccountData(acc, null);
        }

        [LogBefore("send MFA authentication code email for 2FA token")]
        public void SendMfaAuthCodeEmail(string token, string requestorIp)
        {
            var tokenData = DecodeTokenData(token);
            var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.Id == tokenData.Id)
                ?? throw new AttainException("Account not found.");
            DateTime now = DateTime.UtcNow;
            // Each send overwrites MfaAttemptTime, so a code from an earlier email stops verifying
            // once a new one is requested.
            acc.MfaAttemptTime = now;
            Db.SaveChanges();
            SendMfaCodeEmail(acc, now.Ticks, true, requestorIp);
        }

        [LogBefore("send MFA verification code email for account #{accountId}")]
        public void SendMfaVerificationCodeEmail(int accountId)
        {
            var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.Id == accountId)
                ?? throw new AttainException("Account not found.");
            DateTime now = DateTime.UtcNow;
            acc.MfaAttemptTime = now;
            Db.SaveChanges();
            SendMfaCodeEmail(acc, now.Ticks, false, null);
        }

        /// <summary>
        /// The code is the HOTP value for counter, and the caller has saved the same instant as
        /// MfaAttemptTime. isAuthCode picks both the template and its placeholder. A missing
        /// template throws after the attempt time was already saved.
        /// </summary>
        private void SendMfaCodeEmail(CORAccount acc, long counter, bool isAuthCode, string requestorIp)
        {
            var mfaAlgorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            var mfaEmailTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaEmailCodeTimeout);
            var mfaSecretRaw = Base32Encoding.ToBytes(acc.MfaSecret ?? "mfaplaceholder");
            var mfaHashMode = (OtpHashMode)mfaAlgorithm;
            var hotp = new Hotp(mfaSecretRaw, mfaHashMode, 6);
            var code = hotp.ComputeHOTP(counter);
            // Integer division: 300 gives "5 minute(s)", 90 gives "1 minute(s)", 45 gives "45
            // second(s)".
            string validSpan = mfaEmailTimeout >= 60 ? $"{mfaEmailTimeout / 60} minute(s)" : $"{mfaEmailTimeout} second(s)";
            const string VERIFY_CODE = "{VerifyCode}";
            const string AUTH_CODE = "{AuthCode}";
            string tplInternalId = isAuthCode ? "2FA-Authentication-Code" : "2FA-Verification-Code";
            string codeMagicString = isAuthCode ? AUTH_CODE : VERIFY_CODE;
            var template = Db.Set<REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId) ?? throw new AttainException($"Email template '{tplInternalId}' not found.");
            string subject = template.Header.Replace(codeMagicString, code);
            string body = template.Content.Replace(codeMagicString, code).Replace("{RequestorIP}", requestorIp ?? "0.0.0.0").Replace("{ValidTimeSpan}", validSpan);
            string yearPlaceholder = "{Year}";
            body = body.Replace(yearPlaceholder, $"{DateTime.UtcNow.Year}");
            // Adds the individual's title as a display name when there is one; otherwise the bare
            // login is used as the address.
            string toEmail = acc.Ind != null ? $"{acc.Ind.GetIndTitle()} <{acc.Login}>" : acc.Login;
            Utility.Notifications.SendMail(toEmail, null, subject, body, true, false);
        }

        /// <summary>
        /// Reverses EncodeTokenData with the same key. Decryption or JSON errors propagate;
        /// ValidateIdentity and ChangePasswordExpired catch them, the MFA methods do not.
        /// </summary>
        private TokenSignInModel DecodeTokenData(string tokenSignIn)
        {
            var pubKey = _attainSettings.CryptoSharedKey ?? "CRYPTO_SHARED_KEY_PLACEHOLDER";
            return JsonConvert.DeserializeObject<TokenSignInModel>(Crypto.DecryptStringAES(tokenSignIn, pubKey));
        }

        private string EncodeTokenData(TokenSignInModel tokenSignIn)
        {
            var pubKey = _attainSettings.CryptoSharedKey ?? "CRYPTO_SHARED_KEY_PLACEHOLDER";
            return Crypto.EncryptStringAES(JsonConvert.SerializeObject(tokenSignIn), pubKey);
        }

        /// <summary>
        /// IssueTime is set to the current UTC time. Without a device, Token is null and DeviceType
        /// is None.
        /// </summary>
        private TokenSignInModel PrepareTokenData(CORAccount acc, DeviceSignInModel deviceSignIn)
        {
            return new TokenSignInModel { Id = acc.Id, AccName = acc.Login, Token = deviceSignIn?.Token, DeviceType = deviceSignIn?.DeviceType ?? Attain.Contract.Enums.DeviceType.None, IssueTime = DateTime.UtcNow };
        }
    }
}
