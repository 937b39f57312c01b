/*
 * Signs accounts in through a single-sign-on provider or the local "SQL" provider, counts failed
 * attempts and enforces lockouts. It then either sets the ambient account context or returns an
 * encrypted token for a second step. That AES-encrypted JSON TokenSignInModel links the stages:
 * ValidateUri to ValidateIdentity in the account wizard, PerformSignInStepTwo to
 * ChangePasswordExpired for expired passwords, and the MFA methods that draw QR codes, email codes
 * and verify them before PrepareAccountData sets the context. Proxy rules decide which open
 * individuals an account may act as, for the current context and in batches through static queries
 * over injected IQueryable sets. Lockout, password and MFA policy values are read from REFSetting
 * each time they are used.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Misc;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Attain.Core.Contract.Aspects;
using Newtonsoft.Json.Linq;

namespace Attain.Core.Utility
{
    /// <summary>
    /// Registered under two service interfaces. Db, Log, Utility and AccountContext used throughout
    /// come from the UtilityService base, which is built from the core dependencies.
    /// </summary>
    [ServiceFilter]
    [ServiceExport(typeof(IAccountsUtilityService), typeof(IUtilityService))]
    public class AccountsUtilityService : UtilityService, IAccountsUtilityService
    {
        /// <summary>
        /// Read through the AttainSettings property on every access, so authentication flags such
        /// as SingleSignOn and UseAdfs are fetched from the provider each time instead of being
        /// kept in this instance.
        /// </summary>
        private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
        /// <summary>
        /// Settings captured at construction. Only the crypto key for the token helpers and the
        /// instance name shown as the MFA issuer are read from it; everything else goes through the
        /// provider-backed property.
        /// </summary>
        private readonly AttainSettings _attainSettings;
        private ExportFactory<IAuthenticationProviderFactory> _authenticationProviderFactory;

        /// <summary>
        /// Compared with CORAccount.RoleId in the batch proxy queries. An individual with an active
        /// account in this role can act for every open individual.
        /// </summary>
        private const int AdministratorRoleId = 1;

        private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

        private IAuthenticationProviderFactory Authentication => _authenticationProviderFactory.Value;

        public AccountsUtilityService(CoreDependencies coreDependencies, AttainSettings attainSettings,
            ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory,
            ExportFactory<IAuthenticationProviderFactory> authenticationProviderFactory) : base(coreDependencies)
        {
            _attainSettings = attainSettings;
            _attainSettingsProviderFactory = attainSettingsProviderFactory;
            _authenticationProviderFactory = authenticationProviderFactory;
        }
        /// <summary>
        /// Task.FromResult wraps a result computed synchronously, so this and the other Async
        /// wrappers finish on the calling thread. Any exception is captured in the returned task
        /// and surfaces when it is awaited.
        /// </summary>
        public async Task<string> ValidateUriAsync(DeviceSignInModel device, Uri uri)
        {
            return await Task.FromResult(ValidateUri(device, uri));
        }

        /// <summary>
        /// Validate URI for the Account Wizard
        /// </summary>
        [LogBefore("validate URI for the Account Wizard")]
        public string ValidateUri(DeviceSignInModel device, Uri uri)
        {
            // Both a device name and a known device type are required. The token built below
            // carries the device name and device token, and ValidateIdentity later compares these
            // with the caller's identity.
            if (string.IsNullOrEmpty(device.Name) || device.DeviceType == DeviceType.Unknown)
            {
                throw new AttainException("Invalid Account Wizard validation operation.");
            }
            // Id is -1 instead of an account id, AccName carries the absolute URI being validated,
            // and IssueTime is taken in UTC.
            var token = new TokenSignInModel()
            {
                Id = -1,
                AccName = uri.AbsoluteUri,
                IssueTime = DateTime.UtcNow,
                Name = device.Name,
                Token = device.Token,
                DeviceType = device.DeviceType
            };
            // The result is the encrypted JSON of the token. Only DecodeTokenData with the same
            // CryptoSharedKey can read it back.
            return EncodeTokenData(token);
        }

        public async Task<bool> ValidateIdentityAsync(IdentityValidationModel identity, string token)
        {
            return await Task.FromResult(ValidateIdentity(identity, token));
        }

        /// <summary>
        /// Validate identity for the Account Wizard
        /// </summary>
        [LogBefore("validate identity for the Account Wizard")]
        public bool ValidateIdentity(IdentityValidationModel identity, string token)
        {
            // Only an exception whose exact type is AttainException passes through unchanged,
            // keeping its Source. Any other exception, or null, becomes a generic AttainException
            // with the original as inner exception. Subclasses of AttainException fail the
            // exact-type test and are wrapped too. AttainCustomerDataSyncException avoids this
            // because its own catch clause below rethrows it first.
            Func<Exception, Exception> exceptionHandler = ex => ex?.GetType() == typeof(AttainException)
                ? ex
                : new AttainException("Invalid Account Wizard validation operation.", ex);
            // Builds an AttainException whose Source tag lets callers tell the kind of failure
            // apart without parsing the message.
            Func<string, string, Exception> exceptionHandlerMsg = (message, source) => new AttainException(message) { Source = source };

            // A null token gives the generic validation error with no inner exception.
            if (token == null) throw exceptionHandler(null);
            try
            {
                // A decryption or JSON failure reaches the catch below and is reported as the
                // generic error. Otherwise the identity must have a name and a known device type,
                // and its name and device token must equal those that ValidateUri encoded.
                var tokenData = DecodeTokenData(token);
                if (string.IsNullOrEmpty(identity.Name) ||
                    identity.DeviceType == DeviceType.Unknown ||
                    identity.Name != tokenData.Name ||
                    identity.Token != tokenData.Token)
                {
                    throw new AttainException(
                        "Invalid security information encoded in the token.");
                }
            }
            catch (Exception ex) { throw exceptionHandler(ex); }
            try
            {
                // Looks the account up by the lower-cased identity. A null Identity passes null to
                // SingleByAccName.
                var acc = Db.Set<CORAccount>().SingleByAccName(identity.Identity?.ToLower(), true);
                if (acc != null)
                {
                    if (!acc.Active)
                        throw exceptionHandlerMsg("The account is inactive.", "inactiveacc");
                    // Adding an account that is not the sole one requires the MultiAccount feature
                    // among that account's licensed features. Otherwise the data-sync exception is
                    // thrown and passes through unwrapped.
                    if (!identity.Sole)
                    {
                        var licFeats = Utility.Licenses.GetFeaturesForAccount(acc.Id);
                        if (!(licFeats).Contains(FeatureType.MultiAccount))
                            throw new AttainCustomerDataSyncException("The account cannot be added because it does not have the multi-account license.");
                    }
                }
                else
                    throw exceptionHandlerMsg("The Username does not exist in your SP Attain site. Please check the spelling.", "inactiveacc");
            }
            catch (AttainCustomerDataSyncException) { throw; }
            catch (Exception ex) { throw exceptionHandler(ex); }
            // Reached only when no check threw. Failures are always reported as exceptions, never
            // as false.
            return true;
        }

        public async Task<(AccountModel account, string result)> SignInAsync(SignInModel account)
        {
            // SignIn's out message becomes the second tuple item. It is null on success and holds
            // the provider's text when credentials fail.
            return (await Task.FromResult(SignIn(account, out var message)), message);
        }

        public async Task<AccountContextModel> SignInBySsoAsync(string upn)
        {
            // First matches the UPN against an identity's Identity, case-insensitively through
            // ToLower on both sides. The identity and its account must both be active. The
            // includes load the individual and its status, which are needed for the titles and
            // IndividualActive below.
            var indIdentity = await Db.Set<AccountIdentity>()
                .Include(i => i.Account)
                .ThenInclude(a => a.Ind)
                .ThenInclude(i => i.Status)
                .FirstOrDefaultAsync(i => i.Active && i.Account.Active && i.Identity.ToLower() == upn.ToLower());
            // If nothing matched, tries the same UPN against the account Login, with the same
            // active filters.
            if (indIdentity == null)
                indIdentity = await Db.Set<AccountIdentity>()
                    .Include(i => i.Account)
                    .ThenInclude(a => a.Ind)
                    .ThenInclude(i => i.Status)
                    .FirstOrDefaultAsync(i => i.Active && i.Account.Active && i.Account.Login.ToLower() == upn.ToLower());
            var acc = indIdentity?.Account;
            if (acc == null) return null;
            // Title and ShortTitle fall back to the login when the account has no individual
            // (IndId null or not above 0). IndividualActive is false when the individual or its
            // status is missing. The mapping matches PrepareAccountData, but no device is
            // registered and no licenses are loaded.
            var accCtx = new AccountContextModel()
            {
                Id = acc.Id,
                Title = (!acc.IndId.HasValue || acc.IndId.Value <= 0) ? acc.Login : acc.Ind.GetIndTitle(),
                ShortTitle = (!acc.IndId.HasValue || acc.IndId.Value <= 0) ? acc.Login : acc.Ind.GetIndShortTitle(),
                Name = acc.Login,
                IndividualId = acc.IndId ?? 0,
                IndividualFirstName = acc.Ind?.FirstName ?? acc.Login,
                IndividualActive = acc.Ind?.Status?.Open ?? false,
                RoleId = acc.RoleId,
                UniqueId = acc.UniqueId
            };
            // The ambient context is set before returning, so later calls in the same request run
            // as this account.
            AccountContext.Service.Set(accCtx);
            AccountContext.Service.TrySetRemoteRequestMetadata();
            return await Task.FromResult(accCtx);
        }

        /// <summary>
        /// Sign in user account
        /// </summary>
        [LogBefore("sign in user account")]
        public AccountModel SignIn(SignInModel account, out string message)
        {
            // Flow: lockout checks, then authentication through the single-sign-on provider or the
            // "SQL" provider, then PerformSignInStepTwo. A null return with message set means
            // failed credentials. Exceptions signal lockout, inactive or restricted accounts, and
            // expired passwords.
            if (account == null) throw new ArgumentNullException(nameof(account));
            // Trimmed in place, so every later lookup and every provider call sees the trimmed
            // name.
            account.AccName = account.AccName?.Trim();

            message = null;
            CORAccount acc = null;
            AccountIdentity accIdentity = null;
            var tryAgainBySql = false;

            // These three settings feed only the lockout pre-check and its messages.
            // UpdateLogonData reads its own copies.
            var restrictAccounts = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforceFailedSignInLimit);
            var restrictAttempts = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInAttemptsLimit);
            var restrictDuration = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInLockoutDuration);

            acc = Db.Set<CORAccount>().SingleByAccName(account.AccName?.ToLower(), false);

            // A permanent lockout blocks sign-in only while the failed-attempt limit is enforced.
            // Turning that setting off lets the account in without clearing the flag.
            if (acc != null && acc.PermanentLockout && restrictAccounts)
                throw new AttainException($"Account is locked out due to {restrictAttempts} invalid logon attempts. Please contact the administrator.");
            if (acc != null && acc.LockoutStartTime != null && restrictAccounts)
            {
                var now = DateTime.Now;
                // Worked example: with a 15-minute duration and a lockout that started 4.2 minutes
                // ago, sign-in is refused and the message reports Math.Ceiling(15 - 4.2) = 11
                // minutes. Once 15 minutes have passed the account proceeds, and LockoutStartTime
                // stays set until a successful sign-in clears it.
                if (now.Subtract(acc.LockoutStartTime.Value).TotalMinutes < restrictDuration)
                {
                    throw new AttainException($"Account is locked out due to {restrictAttempts} invalid logon attempts. Please try again in {Math.Ceiling((double)restrictDuration - now.Subtract(acc.LockoutStartTime.Value).TotalMinutes)} minutes.");
                }
            }

            // Single-sign-on path unless the caller forces SQL. A forced SQL sign-in still has to
            // pass the exclusive-identity check in the else branch.
            if (AttainSettings.Authentication.SingleSignOn && !account.ForceSql)
            {
                // Run only for its effects on accIdentity and acc. When single sign-on is on
                // without ADFS, it returns at once, so accIdentity stays null and acc keeps the
                // account found by name above.
                new Func<string>(() =>
                {
                    if (AttainSettings.Authentication.SingleSignOn && !AttainSettings.Authentication.UseAdfs)
                        return account.AccName;

                    var _upn = (string)null;
                    var upn = account.AccName?.ToLower() ?? "";

                    // A name containing a backslash but no "@" is matched against Identity only.
                    // If nothing matches, acc becomes null, replacing the account found by name
                    // above.
                    if (upn.Contains("\\") && !upn.Contains("@"))
                    {
                        accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Identity.ToLower() == upn);
                        acc = accIdentity?.Account;
                        _upn = accIdentity?.Account?.Login;
                    }
                    else
                    {
                        // Other names try Identity first, then the account Login. None of these
                        // lookups filters on Active; ValidateIdentityAndAccount checks that after
                        // a successful authentication.
                        accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Identity.ToLower() == upn
                        );
                        acc = accIdentity?.Account;
                        if (accIdentity == null)
                        {
                            accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Account.Login.ToLower() == upn.ToLower()
                            );
                            acc = accIdentity?.Account;
                            _upn = accIdentity?.Account?.Login;
                        }
                    }
                    return _upn ?? upn;
                }).Invoke();

                // The provider key is "AAD" only when UseAdfs is explicitly false; otherwise it is
                // "ADFS".
                var authentication = AttainSettings.Authentication?.UseAdfs == false ? "AAD" : "ADFS";

                //authenticate
                var adAuth = Authentication.TryGet(authentication);
                // TryGet can return null for a key that is not registered. That case, like a
                // rejected password, falls to the branches below.
                if (adAuth != null && adAuth.Authenticate(account.AccName, account.AccPassword, out message))
                {
                    var upn = account.AccName;
                    // When resolution returned early or found nothing, the identity is looked up
                    // here by the authenticated name, and acc comes from it.
                    // ValidateIdentityAndAccount then throws if the identity is missing, or if it
                    // or its account is inactive. tryAgainBySql stays false, so step two skips the
                    // password expiry check.
                    if (accIdentity == null)
                    {
                        accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Identity.ToLower() == upn.ToLower());
                        acc = accIdentity?.Account;
                    }
                    //get the identity and account
                    //validate this identity and still get the acc object
                    ValidateIdentityAndAccount(upn, accIdentity);
                }
                else if (AttainSettings.Authentication.SSOAndSQLSignIn)
                {
                    //exclusion: check whether existing upn has account set to AD only
                    var upn = account.AccName ?? "";
                    // Looks up an active identity on an active account by the account Login. If
                    // that identity is exclusive, sign-in ends with a failure message and no
                    // attempt is counted. Otherwise the same password is tried against the SQL
                    // provider.
                    accIdentity = Db.Set<AccountIdentity>().Include(i => i.Account.Ind).FirstOrDefault(i => i.Active && i.Account.Active && i.Account.Login.ToLower() == upn.ToLower()
                    );
                    if (accIdentity?.Exclusive == true)
                    {
                        Log.Info($"Sign in failed. Reason: identity is set to exclusive and authentication failed ({authentication}). i='{account.AccName}'.");
                        message = "User authentication failed.";
                        return null;
                    }
                    else
                    {
                        tryAgainBySql = true;
                    }
                }
                else
                {
                    // The failure is counted against whatever acc holds after resolution. When
                    // that is null, UpdateLogonData does nothing.
                    Log.Info($"Sign in failed. Reason: invalid account name or password ({authentication}). u='{account.AccName}'.");
                    UpdateLogonData(acc, false);
                    message = "Invalid account name or password.";
                    return null;
                }
            }
            else
            {
                // SSO restriction: if this account has an exclusive single-sign-on identity,
                // the account may only be entered through SSO (any Force-SQL server override is rejected).
                if (account.ForceSql && AttainSettings.Authentication.SingleSignOn)
                {
                    var upn = account.AccName?.ToLower() ?? "";
                    // Case-insensitive because both sides are lower-cased. Only an active,
                    // exclusive identity on an active account blocks password sign-in, and it
                    // throws with Source "ssoexclusive".
                    var ssoExclusive = Db.Set<AccountIdentity>().Any(i => i.Active && i.Account.Active && i.Account.Login.ToLower() == upn && i.Exclusive);
                    if (ssoExclusive)
                    {
                        Log.Info($"Sign in failed. Reason: account is restricted to its exclusive SSO identity; password sign-in not allowed. u='{account.AccName}'.");
                        throw new AttainException("This account is configured to sign in with single sign-on only. Password sign-in is not allowed for it.") { Source = "ssoexclusive" };
                    }
                }
                // Both the plain non-SSO case and an allowed ForceSql request go on to SQL
                // authentication.
                tryAgainBySql = true;
            }

            //sql authentication
            if (tryAgainBySql)
            {
                bool authenticated;
                try
                {
                    // The SQL provider either returns false with message set, or throws. An
                    // AttainException tagged "wrongpass" is counted as a failed attempt before it
                    // is rethrown, so the lockout counter advances on both paths.
                    authenticated = Authentication.Get("SQL").Authenticate(account.AccName, account.AccPassword, out message);
                }
                catch (AttainException e) when (e.Source == "wrongpass")
                {
                    // The provider answers a wrong password with its error: the attempt is counted first.
                    UpdateLogonData(acc, false);
                    throw;
                }
                if (authenticated)
                {
                    // Reloaded by name because the SSO branch may have replaced acc with an
                    // identity's account or with null.
                    acc = Db.Set<CORAccount>().SingleByAccName(account.AccName?.ToLower(), false);
                }
                else
                {
                    Log.Info($"Sign in failed. Reason: invalid account name or password (SQL). u='{account.AccName}'.");
                    UpdateLogonData(acc, false);
                    // The caller sees the message the provider set through its out parameter.
                    return null;
                }
            }

            AccountModel accMod = null;
            try
            {
                // tryAgainBySql tells step two that a local password was used, which turns on the
                // temporary and expired password check.
                accMod = PerformSignInStepTwo(acc, account, tryAgainBySql);

            }
            catch (PasswordExpiredException)
            {
                throw;
            }

            return accMod;
        }

        /// <summary>
        /// Checks, in order: the identity exists, the identity is active, its account is active.
        /// Each failure logs a warning naming the provider key and throws an AttainException with
        /// Source "inactiveacc". The account is read from accIdentity.Account, which the callers
        /// load through Include.
        /// </summary>
        private void ValidateIdentityAndAccount(string upn, AccountIdentity accIdentity)
        {
            var identity = !AttainSettings.Authentication.UseAdfs ? "AAD" : "ADFS";
            if (accIdentity == null)
            {
                Log.Warning($"Sign in failed. Reason: identity does not exist ({identity}). upn='{upn?.ToLower()}'.");
                throw new AttainException("The account does not exist.") { Source = "inactiveacc" };
            }
            if (!accIdentity.Active)
            {
                Log.Warning($"Sign in failed. Reason: identity is inactive ({identity}). i='{accIdentity.Identity}'.");
                throw new AttainException("The identity is inactive.") { Source = "inactiveacc" };
            }
            var acc = accIdentity.Account;
            if (!acc.Active)
            {
                Log.Warning($"Sign in failed. Reason: account is inactive ({identity}). a='{acc.Login}'.");
                throw new AttainException("The account is inactive.") { Source = "inactiveacc" };
            }
        }

        /// <summary>
        /// Success is recorded first, clearing failed attempts, even when a password-expired
        /// exception follows below.
        /// </summary>
        private AccountModel PerformSignInStepTwo(CORAccount acc, DeviceSignInModel account, bool isLocalPassword)
        {
            UpdateLogonData(acc, true);
            AccountModel accMod;

            if (isLocalPassword)
            {
                //check if password is temporary or expired
                if (acc.PasswordTemporary || (acc.PasswordExpire < DateTime.UtcNow))
                {
                    // The encrypted token carries the account id, which ChangePasswordExpired uses
                    // to find the account. The reset row's Guid is attached as
                    // CorrelationIdentifier, and both travel to the caller inside the exception.
                    var tknMod = PrepareTokenData(acc, account);
                    var idttkn = EncodeTokenData(tknMod);
                    var ppc = CreatePasswordResetItemInternal(acc.Id).Guid;

                    throw new PasswordExpiredException("Password expired.") { Source = "requirepwd", Identity = idttkn, CorrelationIdentifier = ppc };

                }
            }
            // With MFA on, the result holds only AccId, an encrypted token and RequiredUpdate, and
            // the account context is not set. VerifyMfaCode calls PrepareAccountData later, after
            // a code has been accepted.
            var isMfaEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEnabled);

            if (!isMfaEnabled)
                accMod = PrepareAccountData(acc, account);
            else
            {
                accMod = new AccountModel();
                accMod.AccId = acc.Id;
            }

            if (isMfaEnabled)
            {
                var tokenData = PrepareTokenData(acc, account);
                // True when the authenticator app is mandatory but not yet configured for this
                // account.
                accMod.RequiredUpdate = IsMfaAuthenticatorAppRequiredForAccount(acc);
                accMod.Identity = EncodeTokenData(tokenData);
            }
            return accMod;
        }

        /// <summary>
        /// True when the MFA authenticator app is required for the given account but not configured yet.
        /// </summary>
        private bool IsMfaAuthenticatorAppRequiredForAccount(CORAccount acc)
        {
            // Delegates to the static form, passing this instance's context.
            return IsMfaAuthenticatorAppRequiredForAccount(Db, acc);
        }

        /// <summary>
        /// Shared policy check: the authenticator app is required only when it is enabled,
        /// Email is disabled as a fallback, and the account does not have it configured yet.
        /// </summary>
        internal static bool IsMfaAuthenticatorAppRequiredForAccount(AttainDbContext db, CORAccount acc)
        {
            // All three conditions must hold. For example, app enabled, email disabled and
            // MfaConfigured false gives true. Enabling email MFA makes the result false for every
            // account.
            return db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaAppEnabled)
                && !db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEmailEnabled)
                && !acc.MfaConfigured;
        }

        private void UpdateLogonData(CORAccount acc, bool loginSuccess)
        {
            // Does nothing for a null account. When the failed-attempt limit is not enforced, it
            // does nothing and saves nothing.
            if (acc == null) return;
            var restrictAccounts = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforceFailedSignInLimit);
            var restrictAttempts = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInAttemptsLimit);
            var restrictInterval = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInAttemptsWindow);
            var restrictPermanentlyBan = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccFailedSignInPermanentLockout);
            if (restrictAccounts)
            {
                if (loginSuccess)
                {
                    // Success clears the counter, the window start and the timed lockout, but
                    // leaves PermanentLockout untouched.
                    acc.FailedSignInAttemptTime = null;
                    acc.FailedSignInAttempts = 0;
                    acc.LockoutStartTime = null;
                }
                else
                {
                    var now = DateTime.Now;
                    // The window is measured from the first failure, because
                    // FailedSignInAttemptTime is set only when the count is reset. Example with a
                    // limit of 3 and a 10-minute window: failures at minutes 0, 4 and 9 give
                    // counts 1, 2 and 3, and LockoutStartTime is set at the third. A failure at
                    // minute 12 instead resets the count to 1 and starts a new window.
                    if (acc.FailedSignInAttemptTime != null && now.Subtract(acc.FailedSignInAttemptTime.Value).TotalMinutes <= restrictInterval)
                    {
                        acc.FailedSignInAttempts++;
                        if (acc.FailedSignInAttempts >= restrictAttempts)
                        {
                            // LockoutStartTime is set to now whenever a counted failure leaves the
                            // count at or above the limit. PermanentLockout is added only when
                            // that setting is on.
                            acc.LockoutStartTime = DateTime.Now;
                            if (restrictPermanentlyBan)
                            {
                                acc.PermanentLockout = true;
                            }
                        }
                    }
                    else
                    {
                        //reset
                        acc.FailedSignInAttempts = 1;
                        acc.FailedSignInAttemptTime = DateTime.Now;
                    }
                }
                // SaveChanges writes every pending change tracked by the context, not only this
                // account's counters.
                Db.SaveChanges();
            }
        }

        private AccountModel PrepareAccountData(CORAccount acc, DeviceSignInModel deviceSignIn)
        {
            // Title and ShortTitle fall back to the login when the account has no linked
            // individual.
            var title = (!acc.IndId.HasValue || acc.IndId.Value <= 0) ? acc.Login : acc.Ind.GetIndTitle();
            var shortTitle = (!acc.IndId.HasValue || acc.IndId.Value <= 0) ? acc.Login : acc.Ind.GetIndShortTitle();
            var accCtx = new AccountContextModel()
            {
                Id = acc.Id,
                Title = title,
                ShortTitle = shortTitle,
                Name = acc.Login,
                IndividualId = acc.IndId ?? 0,
                IndividualFirstName = acc.Ind?.FirstName ?? acc.Login,
                IndividualActive = acc.Ind?.Status?.Open ?? false,
                RoleId = acc.RoleId,
                UniqueId = acc.UniqueId
            };
            // Sets the ambient context and tries to attach remote request metadata before the
            // device and license work below.
            AccountContext.Service.Set(accCtx);
            AccountContext.Service.TrySetRemoteRequestMetadata();
            // Device linking: an existing SYSDevice with the same token is reused, or a new one is
            // added with the given type. The link row is skipped when the account already has a
            // device with this token, and a blank token skips the whole step.
            if (!string.IsNullOrWhiteSpace(deviceSignIn?.Token))
            {
                //process the device so as to save the device token
                if (!Db.Set<CORAccountToDevice>().Any(x => x.AccountId == acc.Id && x.Device.Token == deviceSignIn.Token))
                {
                    var dev = Db.Set<SYSDevice>().FirstOrDefault(x => x.Token == deviceSignIn.Token) ??
                              Db.Set<SYSDevice>().Add(new SYSDevice()
                              {
                                  Token = deviceSignIn.Token,
                                  Type = deviceSignIn.DeviceType
                              }).Entity;
                    Db.Set<CORAccountToDevice>().Add(new CORAccountToDevice()
                    {
                        Device = dev,
                        AccountId = acc.Id
                    });
                    Db.SaveChanges();
                }
            }

            var accMod = acc.ToModelSecure();

            // Licenses are loaded with their feature rows and mapped through ToItemModel, which
            // receives the context.
            var accLics = Db.Set<CORAccountToLicense>().Include(l => l.License)
                .ThenInclude(l => l.LicenseToFeature).Where(l => l.AccountId == acc.Id).ToList();
            accMod.Licenses = accLics.Select(l => l.License.ToItemModel(Db)).ToList();

            return accMod;
        }

        private SYSPasswordReset CreatePasswordResetItemInternal(int accountId)
        {
            // Keeps one reset row per account. An existing row keeps its Guid and only gets a new
            // expiry one month from now (UTC), so earlier links carrying that Guid remain usable.
            var pwdr = Db.Set<SYSPasswordReset>().FirstOrDefault(x => x.AccountId == accountId);
            if (pwdr == null)
                pwdr = Db.Set<SYSPasswordReset>().Add(new SYSPasswordReset
                {
                    AccountId = accountId,
                    Guid = Guid.NewGuid().ToString(),
                    Expires = DateTime.UtcNow.AddMonths(1),
                }).Entity;
            else
            {
                pwdr.Expires = DateTime.UtcNow.AddMonths(1);
            }
            Db.SaveChanges();
            return pwdr;
        }

        public async Task<HttpResponseMessage> GetAvatarAsync(string id, string ix = null, int? size = 48)
        {
            return await Task.FromResult(GetAvatar(id, ix, size));
        }

        /// <summary>
        /// Gets photo as resource response for Microsoft Graph API (AAD and ADFS)
        /// </summary>
        [LogBefore("to get an avatar for account #{id} with ix '{ix}' and size '{size}'")]
        public HttpResponseMessage GetAvatar(string id, string ix = null, int? size = 48)
        {
            // Falls back to a generated default avatar, using 48 when size is null, whenever the
            // lookup returns null.
            var ret = GetAvatarInternal(id, ix, size);
            if (ret == null)
            {
                ret = AvatarHelper.GenerateDefaultAvatarResponse(ix, size ?? 48);
            }
            return ret;
        }

        private HttpResponseMessage GetAvatarInternal(string id, string ix = null, int? size = 48)
        {
            // Returns null, which leads to the default avatar, in these cases: the id is not
            // numeric, no identity with an ADFS authenticator exists for that individual, no user
            // is found, or any error occurs in the remote calls.
            if (!int.TryParse(id, out var individualId))
            {
                return null;
            }
            var identity = Db.Set<AccountIdentity>().FirstOrDefault(i => i.Account.IndId == individualId && i.Authenticator.Authentication == AuthType.ADFS);
            if (string.IsNullOrEmpty(identity?.Identity))
            {
                return null;
            }
            try
            {
                //get user id from upn
                var user = AvatarHelper.GetUser(identity?.Identity) as JObject;
                var value = user?.GetValue("value");
                // Takes the id of the first entry in the "value" array. An empty array throws here
                // and the catch turns that into null.
                var podUserId = value != null ? (string)value[0]["id"] : null;
                if (podUserId is null)
                {
                    return null;
                }
                //get user photo
                return AvatarHelper.GetUserPhoto(podUserId, ix, size);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets accessible proxy usernames
        /// </summary>
        [LogBefore("get accessible proxy individuals (skip='{skip}', take='{take}', keyword='{keyword}').")]
        public ICollection<IndItemModel> GetAccessibleProxies(int skip = 0, int take = 50, string keyword = null)
        {
            // The keyword is split on single spaces, and each word must appear in "First Preferred
            // Last". For example, "ann smi" matches Ann Smith. Repeated spaces produce empty
            // words, which Contains always satisfies.
            var words = string.IsNullOrWhiteSpace(keyword) ? new List<string>() : keyword.Trim().Split(' ').ToList();
            var noKeyword = words.Count == 0;

            // Sorting by last name, then first name, happens before Skip and Take, so pages follow
            // that order. Mapping to item models runs in memory after ToList.
            return AccessibleProxiesQuery().Include(x => x.ItemType)
                                           .Distinct()
                                           .Where(x => noKeyword || words.All(w => (x.FirstName + " " + x.PreferredName + " " + x.LastName).Contains(w)))
                                           .OrderBy(x => x.LastName).ThenBy(x => x.FirstName)
                                           .Skip(skip).Take(take)
                                           .ToList()
                                           .Select(x => x.ToItemModel()).ToList();
        }

        /// <summary>
        /// Checks whether the logged on account has any accessible proxy individuals.
        /// </summary>
        [LogBefore("check whether the account has any accessible proxy individuals.")]
        public bool HasAccessibleProxies()
        {
            // True as soon as one accessible individual exists, using the same rules as
            // GetAccessibleProxies without paging or keywords.
            return AccessibleProxiesQuery().Any();
        }

        private IQueryable<CORInd> AccessibleProxiesQuery()
        {
            var currentAcc = AccountContext.Current;
            // Rights come from the original, non-proxy account, so an account already acting as a
            // proxy still sees its own grants. Administrators never get the no-account flag here,
            // but the static query returns all open individuals for them before the flag is used.
            var originalAcc = currentAcc.IsProxy ? currentAcc.NonProxyAccount : currentAcc;
            var canProxyNoAcc = !originalAcc.IsAdmin && AccountContext.Service.OriginalAccountHasFeature((int)FeatureType.ProxyIndividualWithNoAccount);
            return AccessibleProxiesQuery(originalAcc, canProxyNoAcc,
                Db.Set<CORInd>(), Db.Set<IndProxy>(), Db.Set<CORIndToIndInheritance>(), Db.Set<CORAccount>());
        }

        //shared, context-free proxy resolution: the individual-specific proxies plus the
        //inherited proxies of every individual that holds proxy grants.
        internal static IQueryable<CORInd> AccessibleProxiesQuery(
            AccountContextModel originalAcc, bool canProxyNoAcc,
            IQueryable<CORInd> individuals, IQueryable<IndProxy> proxies,
            IQueryable<CORIndToIndInheritance> inheritance, IQueryable<CORAccount> accounts)
        {
            var indId = originalAcc.IndividualId;
            // Administrators see every open individual, including themselves and individuals
            // without accounts.
            if (originalAcc.IsAdmin) return individuals.Where(x => x.Status.Open);
            // Materialized first, so the Contains below becomes an in-list filter in the second
            // query.
            var proxyWithReports = proxies.Where(x => x.IndId == indId && x.Reports == ProxyReportsMode.Include).Select(x => x.ProxyIndId).ToList();
            // Direct grants with Reports set to DontInclude give the proxied individual. Grants
            // with Include give every Ind2 that the granted individual relates to as Ind1 with
            // direction Below or Peer. Union removes duplicates.
            var proxiesQuery = proxies.Where(x => x.IndId == indId && x.Reports == ProxyReportsMode.DontInclude).Select(x => x.ProxyInd)
                    .Union(inheritance.Where(x => proxyWithReports.Contains(x.Ind1Id) && (x.Direction == Direction.Below || x.Direction == Direction.Peer)).Select(x => x.Ind2));
            // The group join keeps individuals with no account rows. The filter removes the
            // caller's own individual and closed ones, and requires at least one account row
            // unless canProxyNoAcc is true.
            return from ind in proxiesQuery
                   join account in accounts on ind.Id equals account.IndId into indAccounts
                   where (ind.Id != indId) && ind.Status.Open && (canProxyNoAcc || indAccounts.Any())
                   select ind;
        }

        //shared, context-free membership test for a requested proxy target.
        internal static bool CanProxy(IQueryable<CORInd> accessibleProxies, int id)
        {
            // True when the id is among the accessible individuals. SetProxy calls it after
            // checking that the individual exists and is open.
            return accessibleProxies.Any(x => x.Id == id);
        }

        /// <summary>
        /// Gets, for a batch of accounts, the individuals each account is allowed to use as the proxy target.
        /// One round trip regardless of how many accounts are requested; access is resolved in memory.
        /// </summary>
        [LogBefore("get proxy targets batch")]
        public async Task<IReadOnlyDictionary<int, Attain.Contract.Models.Ai.IndProxyTargetsModel>> GetProxyTargetsBatchAsync(int[] indIds)
        {
            var db = Db;
            // The sets are untracked, so the loaded rows are not attached to the context. The
            // license callback is evaluated in memory, per account, inside the static query.
            return await Task.FromResult(ProxyTargetsQuery(indIds,
                db.Set<CORInd>().AsNoTracking(), db.Set<IndProxy>().AsNoTracking(), db.Set<CORIndToIndInheritance>().AsNoTracking(),
                db.Set<CORAccount>().AsNoTracking(), AccountHasNoAccountProxyFeature));
        }

        /// <summary>
        /// Gets the individuals (ids) that may act as proxy for each located individual.
        /// Same access criteria as <see cref="GetProxyTargetsBatchAsync"/>, returned as ids only.
        /// </summary>
        [LogBefore("get proxy actors batch")]
        public async Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetProxyActorsBatchAsync(int[] indIds)
        {
            var db = Db;
            return await Task.FromResult(ProxyActorsQuery(indIds,
                db.Set<CORInd>().AsNoTracking(), db.Set<IndProxy>().AsNoTracking(), db.Set<CORIndToIndInheritance>().AsNoTracking(),
                db.Set<CORAccount>().AsNoTracking(), AccountHasNoAccountProxyFeature));
        }

        //EF cannot translate Licenses.GetFeaturesForAccount(id) (in-memory singleton state),
        //so the batch methods inject this callback instead of calling it inside the projection.
        private bool AccountHasNoAccountProxyFeature(int accountId)
        {
            // A null feature set counts as not having the feature.
            return Utility.Licenses.GetFeaturesForAccount(accountId)?.Contains(FeatureType.ProxyIndividualWithNoAccount) ?? false;
        }

        //shared, context-free resolution of proxy targets for many accounts.
        internal static IReadOnlyDictionary<int, Attain.Contract.Models.Ai.IndProxyTargetsModel> ProxyTargetsQuery(
            int[] indIds,
            IQueryable<CORInd> individuals, IQueryable<IndProxy> proxies,
            IQueryable<CORIndToIndInheritance> inheritance, IQueryable<CORAccount> accounts,
            Func<int, bool> accountHasNoAccountFeature)
        {
            // Non-positive and duplicate ids are dropped, and every remaining id gets an entry
            // even if it ends with no targets. For example, [5, 5, -1, 7] gives entries for 5 and
            // 7.
            var ids = (indIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
            var result = ids.ToDictionary(id => id, _ => new Attain.Contract.Models.Ai.IndProxyTargetsModel());
            if (ids.Length == 0) return result;

            //who can execute proxies: individual -> (account id, role id), actives only
            var actors = ActiveAccountsOfOpenIndividuals(ids, individuals, accounts);
            // Cache keyed by account id, shared with the local function at the end, so each
            // account's license check runs at most once per call.
            var noAccountFeature = new Dictionary<int, bool>();
            // An id that has any active administrator account on an open individual can act for
            // everyone, and its no-account flag is resolved at once. Ids with no active account on
            // an open individual keep the default model.
            foreach (var id in ids.Where(id => actors.Contains(id) && actors[id].Any(a => a.roleId == AdministratorRoleId)))
            {
                result[id].CanActForEveryone = true;
                result[id].NoAccountTargetsAllowed = NoAccountTargetsAllowedFor(id);
            }

            // The remaining ids with an active account hold ordinary grants. If there are none,
            // every entry keeps its current model.
            var grantHolders = ids.Where(id => actors.Contains(id) && !result[id].CanActForEveryone).ToList();
            if (grantHolders.Count == 0) return result;

            //(actor individual, target individual) pairs:
            //        specific grants (p.ProxyIndId == target) union reports-inherited
            //        grants (inheritance(Ind1 == p.ProxyIndId and Direction in (ActorIntegrated, Both)) -> target == Ind2)
            var specific = proxies.Where(p => grantHolders.Contains(p.IndId) && p.Reports == ProxyReportsMode.DontInclude)
                                      .Select(p => new { Actor = p.IndId, Target = p.ProxyIndId });
            // Inherited edges: a grant with Reports set to Include for individual P yields each
            // Ind2 that P relates to as Ind1 with direction Below or Peer.
            var inherited = proxies.Where(p => grantHolders.Contains(p.IndId) && p.Reports == ProxyReportsMode.Include)
                                       .Join(inheritance.Where(h => h.Direction == Direction.Below || h.Direction == Direction.Peer),
                                             p => p.ProxyIndId, h => h.Ind1Id,
                                             (p, h) => new { Actor = p.IndId, Target = h.Ind2Id })
                                       .Distinct();
            // Both parts are materialized, then joined in memory; self-edges and duplicates are
            // removed there.
            var edges = specific.ToList().Concat(inherited.ToList())
                                .Where(p => p.Actor != p.Target) //defensive: an individual is a proxy target of itself anyway
                                .Distinct()
                                .ToList();

            // Only open targets get dictionary keys, so closed targets are filtered out below by
            // targets.ContainsKey.
            var targets = OpenIndividualsWithAccountFlag(edges.Select(p => p.Target).Distinct().ToArray(), individuals, accounts);
            foreach (var actor in edges.GroupBy(p => p.Actor))
            {
                var model = result[actor.Key];
                var actorTargets = actor.Select(p => p.Target).Where(targets.ContainsKey).ToList();
                // The license check runs only when the actor has at least one open target without
                // an active account; otherwise NoAccountTargetsAllowed keeps its default. Targets
                // without an account are kept only when the flag is true.
                if (actorTargets.Any(t => !targets[t].withAccount)) model.NoAccountTargetsAllowed = NoAccountTargetsAllowedFor(actor.Key);
                // Sorted by last name, first name, then id. For example, Adams Zoe (12), Brown Ann
                // (4) and Brown Ann (9) come out as 12, 4, 9.
                model.TargetIds = actorTargets
                                       .Where(t => targets[t].withAccount || model.NoAccountTargetsAllowed)
                                       .OrderBy(t => targets[t].lastName).ThenBy(t => targets[t].firstName).ThenBy(t => t)
                                       .ToList();
            }
            // The local function declared after this return captures actors and noAccountFeature.
            // The ILookup indexer returns an empty sequence for an unknown id, so such an actor
            // yields false.
            return result;

            //whether any active account of the actor may proxy individuals without an account, evaluated once per account
            bool NoAccountTargetsAllowedFor(int actorId) => actors[actorId].Any(a =>
                noAccountFeature.TryGetValue(a.id, out var cached) ? cached : noAccountFeature[a.id] = accountHasNoAccountFeature(a.id));
        }

        //individuals with an active account that may proxy each located individual, ordered by last/first name then id.
        internal static IReadOnlyDictionary<int, IReadOnlyList<int>> ProxyActorsQuery(
            int[] indIds,
            IQueryable<CORInd> individuals, IQueryable<IndProxy> proxies,
            IQueryable<CORIndToIndInheritance> inheritance, IQueryable<CORAccount> accounts,
            Func<int, bool> accountHasNoAccountFeature)
        {
            // Same id cleanup as ProxyTargetsQuery. Every remaining id starts with an empty list,
            // which stays empty when the individual is closed or has no qualifying actors.
            var ids = (indIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
            var result = ids.ToDictionary(id => id, _ => (IReadOnlyList<int>)Array.Empty<int>());
            if (ids.Length == 0) return result;

            //targets that can be proxied at all (open)
            var targets = OpenIndividualsWithAccountFlag(ids, individuals, accounts);
            var targetIds = targets.Keys.ToList();
            // No open targets means no actors are looked up at all.
            if (targetIds.Count == 0) return result;

            //individual-specific proxies: target -> actor
            var specific = proxies.Where(p => targetIds.Contains(p.ProxyIndId) && p.Reports == ProxyReportsMode.DontInclude)
                                      .Select(p => new { Actor = p.IndId, Target = p.ProxyIndId });
            //IND-to-IND inherited proxies: the grant lives on Ind1, so targeting Ind2 -> Ind1-granting individuals -> actor
            var inherited = proxies.Where(p => p.Reports == ProxyReportsMode.Include)
                                       .Join(inheritance.Where(h => targetIds.Contains(h.Ind2Id) && (h.Direction == Direction.Below || h.Direction == Direction.Peer)),
                                             p => p.ProxyIndId, h => h.Ind1Id,
                                             (p, h) => new { Actor = p.IndId, Target = h.Ind2Id })
                                       .Distinct();
            //administrators proxy everyone
            var administrators = accounts.Where(a => a.Active && a.RoleId == AdministratorRoleId && a.IndId != null)
                                         .Select(a => a.IndId.Value).Distinct().ToList();

            // Edges combine direct grants, inherited grants and one edge from every administrator
            // individual to every target. For example, 2 administrators and 3 targets add 6 edges
            // before self-edges and duplicates are dropped.
            var edges = specific.ToList().Concat(inherited.ToList())
                                .Concat(targetIds.SelectMany(t => administrators.Select(a => new { Actor = a, Target = t })))
                                .Where(p => p.Actor != p.Target) //defensive: an individual is a proxy target of itself anyway
                                .Distinct()
                                .ToList();

            var actorIds = edges.Select(p => p.Actor).Distinct().ToArray();
            // Only actors with an active account on an open individual count, so administrators
            // whose individual is closed drop out in the filter below.
            var actors = ActiveAccountsOfOpenIndividuals(actorIds, individuals, accounts);

            //evaluated once per distinct actor account (a person may have several actives)
            var noAccountFeature = new Dictionary<int, bool>();

            // Names for all actor ids, keyed by id. The ordering below runs only on actors that
            // passed the filter, and those all have individual rows.
            var actorNames = individuals.Where(i => actorIds.Contains(i.Id))
                                        .Select(i => new { i.Id, i.LastName, i.FirstName }).ToDictionary(i => i.Id);

            foreach (var target in edges.GroupBy(p => p.Target))
            {
                // For a target without an active account, only actors whose license allows
                // proxying individuals with no account are kept.
                var targetHasAccount = targets[target.Key].withAccount;
                result[target.Key] = target.Select(p => p.Actor)
                                           .Where(a => actors.Contains(a) && (targetHasAccount || NoAccountTargetsAllowedFor(a)))
                                           .OrderBy(a => actorNames[a].LastName).ThenBy(a => actorNames[a].FirstName).ThenBy(a => a)
                                           .ToList();
            }
            // Targets with no edges keep the empty list they were given at the start.
            return result;

            //whether any active account of the actor may proxy individuals without an account
            bool NoAccountTargetsAllowedFor(int actorId) => actors[actorId].Any(a =>
                noAccountFeature.TryGetValue(a.id, out var cached) ? cached : noAccountFeature[a.id] = accountHasNoAccountFeature(a.id));
        }

        //active account ids per open individual (each individual may have several actives); ids is expected distinct, >0
        private static ILookup<int, (int id, int roleId)> ActiveAccountsOfOpenIndividuals(int[] ids,
            IQueryable<CORInd> individuals, IQueryable<CORAccount> accounts)
        {
            // Two queries: first the open individuals among the ids, then the active accounts
            // linked to them. The lookup groups (account id, role id) pairs by individual, and an
            // individual with no active account is absent from it.
            var openIds = individuals.Where(i => ids.Contains(i.Id) && i.Status.Open).Select(i => i.Id).ToList();
            return accounts.Where(a => a.Active && a.IndId != null && openIds.Contains(a.IndId.Value))
                           .Select(a => new { IndId = a.IndId.Value, a.Id, a.RoleId })
                           .ToList()
                           .ToLookup(a => a.IndId, a => (a.Id, a.RoleId));
        }

        //open individuals with the last/firstname sort key and whether the individual has an active account
        private static Dictionary<int, (string lastName, string firstName, bool withAccount)> OpenIndividualsWithAccountFlag(
            int[] ids, IQueryable<CORInd> individuals, IQueryable<CORAccount> accounts)
        {
            // Only open individuals get keys. withAccount is true when at least one active account
            // points to the individual.
            var openIndividuals = individuals.Where(i => ids.Contains(i.Id) && i.Status.Open)
                                     .Select(i => new { i.Id, i.LastName, i.FirstName }).ToList();
            var openIds = openIndividuals.Select(i => i.Id).ToList();
            var withAccount = accounts.Where(a => a.Active && a.IndId != null && openIds.Contains(a.IndId.Value))
                                      .Select(a => a.IndId.Value).Distinct().ToList().ToHashSet();
            return openIndividuals
                              .ToDictionary(i => i.Id, i => (i.LastName, i.FirstName, withAccount.Contains(i.Id)));
        }

        /// <summary>
        /// Gets accessible proxy usernames
        /// </summary>
        [LogBefore("get accessible proxy individuals asynchronously (skip='{skip}', take='{take}', keyword='{keyword}').")]
        public async Task<ICollection<IndItemModel>> GetAccessibleProxiesAsync(int skip = 0, int take = 50, string keyword = null)
        {
            return await Task.FromResult(GetAccessibleProxies(skip, take, keyword));
        }

        /// <summary>
        /// Sets the proxy to a new account.
        /// </summary>
        [LogBefore("set proxy to individual #{id}.")]
        public AccountContextModel SetProxy(int id)
        {
            // The current context is copied, and changes are made on the copy until Set is called.
            // The feature check reads the license of the original account.
            var accCtx = new AccountContextModel();
            accCtx.CopyProperties(AccountContext.Service.Get());

            var originalAccHasAccountProxy = this.AccountContext.Service.OriginalAccountHasFeature((int)FeatureType.ProxyIndividualWithNoAccount);
            // An id of 0 leaves proxy mode by restoring the saved non-proxy account. When no proxy
            // is active, the copy is returned and nothing is set.
            if (id == 0)
            {
                var nonProxyAcc = accCtx.NonProxyAccount;
                if (nonProxyAcc != null)
                {
                    AccountContext.Service.Set(nonProxyAcc);
                    accCtx = nonProxyAcc;
                }
            }
            else
            {
                var currentAcc = accCtx;
                // Checks run in this order: the individual exists, it is open, and it is
                // accessible to the original account.
                var proxyObject = Db.Set<CORInd>().Include(x => x.Status).FirstOrDefault(x => x.Id == id) ?? throw new AttainException("Individual not found.");
                var origAcc = currentAcc.IsProxy ? currentAcc.NonProxyAccount : currentAcc;
                if (!proxyObject.Status.Open) throw new AttainException("Cannot proxy an inactive individual.");
                if (!CanProxy(AccessibleProxiesQuery(), id)) throw new AttainException("You are not allowed to proxy this individual.");

                // A copy of the original account becomes NonProxyAccount. Switching from one proxy
                // to another therefore keeps the real account, and an id of 0 can restore it.
                var proxiedOrigAcc = new AccountContextModel();
                proxiedOrigAcc.CopyProperties(origAcc);
                accCtx.NonProxyAccount = proxiedOrigAcc;
                accCtx.Title = proxyObject.GetIndTitle();
                accCtx.ShortTitle = proxyObject.GetIndShortTitle();
                accCtx.IndividualId = proxyObject.Id;
                accCtx.IndividualFirstName = proxyObject.FirstName;
                accCtx.IndividualActive = proxyObject.Status.Open;

                // The target's first active account supplies the id, login and role. If there is
                // none, the original account's license must allow proxying individuals with no
                // account; the context then gets Id 0, no name and role 0.
                var acc = Db.Set<CORAccount>().FirstOrDefault(x => x.IndId == id && x.Active);
                if (acc != null)
                {
                    accCtx.Id = acc.Id;
                    accCtx.Name = acc.Login;
                    accCtx.RoleId = acc.RoleId;
                }
                else
                {
                    if (originalAccHasAccountProxy)
                    {
                        accCtx.Id = 0;
                        accCtx.Name = null;
                        accCtx.RoleId = 0;
                    }
                    else
                        throw new AttainException("You cannot proxy an individual with no associated account.");
                }

                AccountContext.Service.Set(accCtx);
            }
            return accCtx;
        }

        /// <summary>
        /// Creates a password reset item
        /// </summary>
        /// <param name="email">Email of the password reset request</param>
        [LogBefore("create a password reset request for email '{email}'")]
        public AccountPasswordResetModel CreatePasswordResetItem(string email)
        {
            // The email is trimmed and lower-cased before lookup. The returned Token is the reset
            // row's Guid, which ChangePassword later matches against model.Guid.
            var lemail = email.Trim().ToLower();
            var accId = ValidateAccountByEmail(lemail);
            var pwdr = CreatePasswordResetItemInternal(accId);
            return new AccountPasswordResetModel { AccId = accId, Email = lemail, Token = pwdr.Guid };
        }

        public int ValidateAccountByEmail(string email, bool throwException = true)
        {
            // Returns 0 when the email is blank or no active account has that exact Login. It
            // throws instead unless throwException is false.
            var accId = 0;
            if (!string.IsNullOrWhiteSpace(email))
            {
                var lgn = email.Trim();
                var acc = Db.Set<CORAccount>().FirstOrDefault(x => x.Login == lgn && x.Active);
                if (acc != null) accId = acc.Id;
            }
            if (accId == 0 && throwException) throw new AttainException("The account does not exist or is inactive.");
            return accId;
        }

        /// <summary>
        /// Changes provided account's password
        /// </summary>
        [LogBefore("change the account password for {model.Email}")]
        public AccountPasswordResetModel ChangePassword(AccountNewPasswordModel model)
        {
            model.Validate(null);
            // When UseEmail is false, the expired-password flow runs with the identity token and
            // old password. Otherwise the reset-Guid flow below runs.
            if (!model.UseEmail)
            {
                return ChangePasswordExpired(model);
            }

            // Checks, in order: a reset row with this Guid exists, its UTC expiry has not passed,
            // its account is active, and the login equals the email case-insensitively. A login
            // mismatch reuses the no-request message.
            SYSPasswordReset passwordReset = Db.Set<SYSPasswordReset>().Include(x => x.Account)
                    .FirstOrDefault(x => x.Guid == model.Guid);
            if (passwordReset == null)
                throw new AttainException("There is no password change request for the given email address.");
            if (DateTime.UtcNow > passwordReset.Expires)
                throw new AttainException("Your password reset request expired. Please generate new request.");
            if (!passwordReset.Account.Active)
                throw new AttainException("Your account is inactive.");
            if (passwordReset.Account.Login.ToLower() != model.Email.Trim().ToLower())
                throw new AttainException("There is no password change request for the given email address.");

            // The new password is checked against the minimum length, the complexity flag and the
            // reuse callback.
            model.ValidatePassword(passwordReset.AccountId, GetMinAccountPassword(), EnforcePasswordComplexity(),
                ValidatePasswordReuse);

            var acc = passwordReset.Account;
            var accId = acc.Id;
            acc.Password = PasswordHash.CreateHash(model.NewPassword);
            acc.PasswordTemporary = false;
            acc.PasswordExpire = GetNextPasswordExpireDate();

            // The reset row is removed in the same save as the new password, so each Guid works
            // only once.
            Db.Set<SYSPasswordReset>().Remove(passwordReset);
            Db.SaveChanges();

            return new AccountPasswordResetModel { AccId = accId, Email = acc.Login };
        }

        private AccountPasswordResetModel ChangePasswordExpired(AccountNewPasswordModel model)
        {
            // Get data from token
            TokenSignInModel tokenData;
            // The identity token is the one PerformSignInStepTwo placed in
            // PasswordExpiredException. Its account Id selects the account, and a token that fails
            // to decode gives the session message.
            if (string.IsNullOrEmpty(model.IdentityToken))
                throw new AttainException("Invalid request.");

            try
            {
                tokenData = DecodeTokenData(model.IdentityToken);
            }
            catch
            {
                throw new AttainException("Invalid or expired session. Please sign in again.");
            }

            // Fetch with account id
            var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.Id == tokenData.Id)
                     ?? throw new AttainException("Account not found.");
            if (!acc.Active) throw new AttainException("Your account is inactive.");

            // validate old password and the new one
            if (!PasswordHash.ValidatePassword(model.OldPassword, acc.Password)) throw new AttainException("The old password is invalid.");
            // The old password has already been checked against the stored hash, so the new one is
            // validated only for a caller who knows the current password.
            model.ValidatePassword(acc.Id, GetMinAccountPassword(), EnforcePasswordComplexity(),
                ValidatePasswordReuse);

            acc.Password = PasswordHash.CreateHash(model.NewPassword);
            acc.PasswordTemporary = false;
            acc.PasswordExpire = GetNextPasswordExpireDate();

            // save changes
            Db.SaveChanges();

            return new AccountPasswordResetModel { AccId = acc.Id, Email = acc.Login };
        }

        public DateTime? GetNextPasswordExpireDate()
        {
            return GetNextPasswordExpireDate(DateTime.UtcNow);
        }
        public DateTime? GetNextPasswordExpireDate(DateTime since)
        {
            var expireDays = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccEnforcePasswordChangeDays);
            // A setting of 90 returns since plus 90 days. A null, zero or negative setting returns
            // null, meaning the password does not expire.
            return (!expireDays.HasValue || expireDays.Value <= 0) ? null : (DateTime?)since.AddDays(expireDays.Value);
        }
        public int GetMinAccountPassword()
        {
            var passwordMin = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccMinPasswordLength);
            // A null setting means no minimum, which is returned as 0.
            return (passwordMin == null) ? 0 : passwordMin.Value;
        }
        public bool EnforcePasswordComplexity()
        {
            return Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforcePasswordComplexity);
        }
        public bool ValidatePasswordReuse(int accId, string value, out string message)
        {
            message = string.Empty;
            var reusePolicy = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccEnforcePasswordReusePolicy);
            // A null or zero setting turns the check off. Otherwise the candidate is compared with
            // each hash GetPasswordHashes returns for the account and the configured count, and
            // any match fails with a message. Errors are logged and also fail, with a generic
            // message.
            if (reusePolicy != null && reusePolicy != 0) // Assert password re-use policy enabled
            {
                try
                {
                    var reuseCount = reusePolicy.Value;
                    var isReusable = Db.Set<CORAccountHistory>().GetPasswordHashes(accId, reuseCount)
                                       .Any(h => PasswordHash.ValidatePassword(value, h.Password));
                    if (isReusable)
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

        /// <summary>
        /// Gets the MFA QR code bytes for the given 2FA token
        /// </summary>
        [LogBefore("generate MFA QR code bytes for 2FA token")]
        public byte[] GetMfaQrCodeBytes(string token)
        {
            return GenerateMfaQrCodeBytes(token);
        }

        /// <summary>
        /// Gets the MFA QR code as Base64 string for the given 2FA token
        /// </summary>
        [LogBefore("generate MFA QR code (Base64) for 2FA token")]
        public string GetMfaQrCode64(string token)
        {
            var bytes = GenerateMfaQrCodeBytes(token);
            // The PNG bytes are wrapped in a base64 data URI that can be used directly as an image
            // source.
            return "data:image/png;base64," + Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Builds the 2FA token for a known account (same format as Email MFA auth).
        /// </summary>
        [LogBefore("build 2FA token for account #{accountId}")]
        public string BuildMfaToken(int accountId)
        {
            var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.Id == accountId)
                    ?? throw new AttainException("Account not found.");
            // Built with no device, so Token is null and DeviceType is Unknown. The format is the
            // same as the token PerformSignInStepTwo issues.
            var tokenMod = PrepareTokenData(acc, null);
            return EncodeTokenData(tokenMod);
        }

        /// <summary>
        /// Generates MFA QR code bytes
        /// </summary>
        private byte[] GenerateMfaQrCodeBytes(string token)
        {
            // The token's account id picks the account. If it has no secret, one is created and
            // saved here, so the QR code and a later VerifyMfaCode use the same secret.
            var tokenData = DecodeTokenData(token);
            var acc = Db.Set<CORAccount>().Include(a => a.Ind).FirstOrDefault(a => a.Id == tokenData.Id)
                    ?? throw new AttainException("Account not found.");
            var tokenAlgorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            var tokenTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAppCodeTimeout);
            // The same integer setting is cast to the QRCoder algorithm enum here and to OtpNet's
            // hash mode during verification.
            var urlAlgorithm = (QRCoder.PayloadGenerator.OneTimePassword.OneTimePasswordAuthAlgorithm)tokenAlgorithm;

            var issuer = "SP Attain (" + (_attainSettings.Instance ?? "attain") + ")";
            if (string.IsNullOrEmpty(acc.MfaSecret))
            {
                // Twenty random bytes, Base32-encoded, become the shared TOTP and HOTP secret.
                acc.MfaSecret = OtpNet.Base32Encoding.ToString(OtpNet.KeyGeneration.GenerateRandomKey(20));
                Db.SaveChanges();
            }
            var generator = new QRCoder.PayloadGenerator.OneTimePassword
            {
                Secret = acc.MfaSecret,
                Issuer = issuer,
                Label = acc.Login,
                Type = QRCoder.PayloadGenerator.OneTimePassword.OneTimePasswordAuthType.TOTP,
                AuthAlgorithm = urlAlgorithm,
                Period = tokenTimeout
            };
            var url = $"{generator}&algorithm={urlAlgorithm}";
            if (tokenTimeout == 30)
                url += "&period=30";

            var qrGenerator = new QRCoder.QRCodeGenerator();
            // Error-correction level Q; GetGraphic(5) draws each QR module as 5 pixels.
            var qrCodeData = qrGenerator.CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.Q);
            var qrCode = new QRCoder.PngByteQRCode(qrCodeData);

            return qrCode.GetGraphic(5);
        }

        [LogBefore("verify MFA code for 2FA token")]
        public AccountModel VerifyMfaCode(string token, string code)
        {
            // Decoding the token gives the account id, and the individual and status are loaded
            // for PrepareAccountData.
            var tokenData = DecodeTokenData(token);
            var acc = Db.Set<CORAccount>().Include(a => a.Ind).ThenInclude(i => i.Status).FirstOrDefault(a => a.Id == tokenData.Id)
                    ?? throw new AttainException("Account not found.");

            if (string.IsNullOrEmpty(acc.MfaSecret))
            {
                acc.MfaSecret = OtpNet.Base32Encoding.ToString(OtpNet.KeyGeneration.GenerateRandomKey(20));
                Db.SaveChanges();
            }
            var secret = OtpNet.Base32Encoding.ToBytes(acc.MfaSecret);
            var tokenAlgorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            var tokenTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAppCodeTimeout);
            // Checks a 6-digit TOTP using the configured period and hash mode against the current
            // UTC time.
            var mfaAppToken = new OtpNet.Totp(secret, tokenTimeout, (OtpNet.OtpHashMode)tokenAlgorithm, 6)
                                                .VerifyTotp(DateTime.UtcNow, code, out var timeUsed);

            var mfaEmailEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEmailEnabled);
            // If the app code fails and email MFA is on, the code is checked as HOTP. The counter
            // is the tick count of MfaAttemptTime, the same value SendMfaCodeEmail used. It is
            // accepted only while the attempt time plus the email timeout is still ahead: with 300
            // seconds, a code sent 200 seconds ago is checked, one sent 301 seconds ago is not.
            if (!mfaAppToken && mfaEmailEnabled)
            {
                if (acc.MfaAttemptTime != null)
                {
                    var mfaEmailTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaEmailCodeTimeout);
                    if (acc.MfaAttemptTime.Value.AddSeconds(mfaEmailTimeout) > DateTime.UtcNow)
                    {
                        mfaAppToken = new OtpNet.Hotp(secret, (OtpNet.OtpHashMode)tokenAlgorithm, 6)
                                        .VerifyHotp(code, acc.MfaAttemptTime.Value.Ticks);
                    }
                }
            }

            // A null result tells the caller the code was rejected. No context is set.
            if (!mfaAppToken) return null;

            // if authenticator app is required on this account but not yet configured
            if (IsMfaAuthenticatorAppRequiredForAccount(acc))
            {
                // they've just configured the authenticator app, so flag that down
                acc.MfaConfigured = true;
                Db.SaveChanges();
            }
            // MFA sign-in sets the account context and loads licenses only here. Null is passed as
            // the device, so no device is registered.
            return PrepareAccountData(acc, null);
        }

        [LogBefore("send MFA authentication code email for 2FA token")]
        public void SendMfaAuthCodeEmail(string token, string requestorIp)
        {
            var tokenData = DecodeTokenData(token);
            var acc = Db.Set<CORAccount>().Include(a => a.Ind).FirstOrDefault(a => a.Id == tokenData.Id)
                    ?? throw new AttainException("Account not found.");
            var timeNow = DateTime.UtcNow;
            // The saved attempt time's ticks are the HOTP counter, and each new send replaces
            // them, so codes from earlier emails stop matching.
            acc.MfaAttemptTime = timeNow;
            Db.SaveChanges();
            SendMfaCodeEmail(acc, timeNow.Ticks, true, requestorIp);
        }

        [LogBefore("send MFA verification code email for account #{accountId}")]
        public void SendMfaVerificationCodeEmail(int accountId)
        {
            var acc = Db.Set<CORAccount>().Include(a => a.Ind).FirstOrDefault(a => a.Id == accountId)
                    ?? throw new AttainException("Account not found.");
            var timeNow = DateTime.UtcNow;
            acc.MfaAttemptTime = timeNow;
            Db.SaveChanges();
            // Same counter handling as the authentication email, but it uses the verification
            // template and sends no requestor IP.
            SendMfaCodeEmail(acc, timeNow.Ticks, false, null);
        }

        private void SendMfaCodeEmail(CORAccount acc, long counter, bool isAuthCode, string requestorIp)
        {
            var tokenAlgorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            var tokenTimeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaEmailCodeTimeout);
            if (string.IsNullOrEmpty(acc.MfaSecret))
            {
                acc.MfaSecret = OtpNet.Base32Encoding.ToString(OtpNet.KeyGeneration.GenerateRandomKey(20));
                Db.SaveChanges();
            }
            var secret = OtpNet.Base32Encoding.ToBytes(acc.MfaSecret);
            // Six-digit HOTP over the account secret with the given counter, using the configured
            // hash mode.
            var authCode = new OtpNet.Hotp(secret, (OtpNet.OtpHashMode)tokenAlgorithm, 6).ComputeHOTP(counter);

            // Examples: 45 gives "45 second(s)", 300 gives "5 minute(s)", and 90 gives "1
            // minute(s)" because of integer division.
            string validTimeSpan = (tokenTimeout < 60) ? $"{tokenTimeout} second(s)" : $"{tokenTimeout / 60} minute(s)";
            string tplInternalId = isAuthCode ? "2FA-Authentication-Code" : "2FA-Verification-Code";
            string txtCodePlaceholder = isAuthCode ? "{AuthCode}" : "{VerifyCode}";

            // The template is chosen by internal reference, and so is the placeholder replaced in
            // both the subject and the body.
            var tplRef = Db.Set<REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId);
            if (tplRef == null)
                throw new AttainException($"Email template '{tplInternalId}' not found.");

            var subject = tplRef.Header.Replace(txtCodePlaceholder, authCode);
            var body = tplRef.Content.Replace(txtCodePlaceholder, authCode)
                                             .Replace("{RequestorIP}", requestorIp ?? "0.0.0.0")
                                             .Replace("{ValidTimeSpan}", validTimeSpan);
            body = body.Replace("{Year}", $"{DateTime.UtcNow.Year}");

            // The recipient is formatted as "Title <login>" when an individual exists; otherwise
            // the login alone is the address.
            var to = (acc.Ind != null) ? $"{acc.Ind.GetIndTitle()} <{acc.Login}>" : acc.Login;
            Utility.Notifications.SendMail(to,null,subject,body,true,false);
        }

        private TokenSignInModel DecodeTokenData(string tokenSignIn)
        {
            var cryptoKey = _attainSettings.CryptoSharedKey ?? "<crypto-shared-key>";
            // Decrypts, then deserializes. EncodeTokenData does the reverse with the same key, so
            // a token decodes only under the key it was made with.
            return JsonConvert.DeserializeObject<TokenSignInModel>(Crypto.DecryptStringAES(tokenSignIn, cryptoKey));
        }
        private string EncodeTokenData(TokenSignInModel tokenSignIn)
        {
            var cryptoKey = _attainSettings.CryptoSharedKey ?? "<crypto-shared-key>";
            return Crypto.EncryptStringAES(JsonConvert.SerializeObject(tokenSignIn), cryptoKey);
        }
        private TokenSignInModel PrepareTokenData(CORAccount acc, DeviceSignInModel deviceSignIn)
        {
            // Holds the account id and login, plus the device token and type when a device is
            // given. IssueTime is in UTC.
            return new TokenSignInModel()
            {
                Id = acc.Id,
                AccName = acc.Login,
                Token = deviceSignIn?.Token,
                DeviceType = deviceSignIn?.DeviceType ?? DeviceType.Unknown,
                IssueTime = DateTime.UtcNow
            };
        }
    }
}
