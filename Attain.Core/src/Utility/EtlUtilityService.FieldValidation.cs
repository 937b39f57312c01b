/*
 * Validators that check one feed row against the other rows of the feed and against stored
 * accounts, appending EtlErrorType codes to a list the caller passes by ref. The email, login and
 * InternalId checks stop at the first failure, so each adds at most one code. The manager check
 * can add two, and ValidateUnauthorized up to two. ValidateManagerId can also reset the row's
 * Status to None.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Transactions;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        private void ValidateEmail(EtlIndividualModel extUser, ICollection<EtlIndividualModel> allExtUsers, ref List<EtlErrorType> errors)
        {
            if (string.IsNullOrWhiteSpace(extUser.Email))
            {
                errors.Add(EtlErrorType.EmailInvalid);
                return;
            }
            // Feed duplicates are found ignoring case, with the row itself excluded by reference.
            // After that, the email counts as taken when it is the login of an account linked to a
            // different InternalId, or of an account with no feed link at all.
            var dublicated = allExtUsers.Count(x => x.Email?.ToLower() == extUser.Email?.ToLower() && x != extUser);
            if (dublicated > 0)
            {
                errors.Add(EtlErrorType.EmailDuplicate);
                return;
            }
            var extists = Db.Set<EXTUserToAccount>().Include(x => x.Account).Count(x => x.Account.Login.Equals(extUser.Email) && !x.InternalId.Equals(extUser.InternalId));
            if (extists > 0)
            {
                errors.Add(EtlErrorType.EmailDuplicate);
                return;
            }
            // For example, an account created outside the feed with this login and no
            // EXTUserToAccount row yields EmailDuplicate.
            var acc = Db.Set<CORAccount>().FirstOrDefault(x => x.Login.Equals(extUser.Email));
            if (acc != null)
            {
                var extUserAcc = Db.Set<EXTUserToAccount>().Count(x => x.AccountId == acc.Id);
                if (extUserAcc == 0)
                {
                    errors.Add(EtlErrorType.EmailDuplicate);
                    return;
                }
            }
        }
        private void ValidateLogin(EtlIndividualModel extUser, ICollection<EtlIndividualModel> allExtUsers, ref List<EtlErrorType> errors)
        {
            if (string.IsNullOrWhiteSpace(extUser.Login))
            {
                errors.Add(EtlErrorType.LoginInvalid);
                return;
            }

            // With ADFS, only the trimmed login's format is checked against _loginRegex; the
            // duplicate checks in the else branch do not run.
            if (_authenticator != null && _authenticator.Authentication == AuthType.ADFS)
            {
                var login = extUser.Login.Trim();
                var isCorrect = _loginRegex.Match(login).Success;
                if (!isCorrect)
                {
                    errors.Add(EtlErrorType.LoginInvalid);
                    return;
                }
            }
            else
            {
                var dublicated = allExtUsers.Count(x => x.Login?.ToLower() == extUser.Login?.ToLower() && x != extUser);
                if (dublicated > 0)
                {
                    errors.Add(EtlErrorType.LoginDuplicate);
                    return;
                }
                if (_authenticator == null)
                {
                    return;
                }

                // The account already linked to this InternalId is excluded, so an update that
                // keeps its login does not collide with its own identity. Only identities under
                // the current authenticator are counted.
                var extUserAccId = Db.Set<EXTUserToAccount>().FirstOrDefault(x => x.InternalId == extUser.InternalId)?.AccountId;
                var extists = Db.Set<AccountIdentity>().Include(x => x.Authenticator).Count(x => x.Authenticator.Id == _authenticator.Id && x.Identity.Equals(extUser.Login) && x.AccountId != extUserAccId);
                if (extists > 0)
                {
                    errors.Add(EtlErrorType.LoginDuplicate);
                    return;
                }
            }
        }
        private void ValidateInternalId(EtlIndividualModel extUser, ICollection<EtlIndividualModel> allExtUsers, ref List<EtlErrorType> errors)
        {
            var mode = extUser.Mode;
            if (string.IsNullOrWhiteSpace(extUser.InternalId))
            {
                errors.Add(EtlErrorType.InternalIdInvalid);
                return;
            }

            var dublicated = allExtUsers.Count(x => x.InternalId?.ToLower() == extUser.InternalId?.ToLower() && x != extUser);
            if (dublicated > 0)
            {
                errors.Add(EtlErrorType.InternalIdDuplicate);
                return;
            }

            // The database check runs only for rows whose Mode is Create, so it relies on
            // GetCreates having set Mode; other rows get only the in-feed check.
            if (mode == EtlMode.Create)
            {
                var exists = Db.Set<EXTUserToAccount>().Count(x => x.InternalId.Equals(extUser.InternalId));
                if (exists > 0)
                    errors.Add(EtlErrorType.InternalIdDuplicate);
            }
        }
        private void ValidateManagerId(EtlIndividualModel extUser, ICollection<EtlIndividualModel> allExtUsers, ref List<EtlErrorType> errors)
        {
            if (!string.IsNullOrWhiteSpace(extUser.ManagerInternalId))
            {
                // A row naming itself as manager is accepted only when its email is in the
                // hierarchy filters, and its Status is then set to None; otherwise it gets
                // SelfManager. This comparison ignores case, while the lookup below compares with
                // ==.
                if (extUser.InternalId.Equals(extUser.ManagerInternalId, StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrWhiteSpace(extUser.Email) && GetHierarchyFilters().Contains(extUser.Email.Trim().ToLower()))
                    {
                        extUser.Status = EtlStatus.None;
                    }
                    else
                        errors.Add(EtlErrorType.SelfManager);
                    return;
                }
                var manager = Db.Set<EXTUserToAccount>().Include(x => x.Account).Include(x => x.Account.Ind).Include(x => x.Account.Ind.Status).FirstOrDefault(x => x.InternalId == extUser.ManagerInternalId);
                // A manager with no stored link gets ManagerDoesNotExist. A linked manager without
                // an individual, or whose individual's status is not open, gets ManagerInactive.
                // In both cases ManagerUnauthorized is added too when the manager's own feed row
                // is flagged Unauthorized.
                if (manager == null)
                {
                    errors.Add(EtlErrorType.ManagerDoesNotExist);
                    var mng = allExtUsers.FirstOrDefault(x => x.InternalId == extUser.ManagerInternalId);
                    if (mng?.Unauthorized == true)
                        errors.Add(EtlErrorType.ManagerUnauthorized);
                }
                else if (manager.Account.Ind == null || !manager.Account.Ind.Status.Open)
                {
                    errors.Add(EtlErrorType.ManagerInactive);
                    var mng = allExtUsers.FirstOrDefault(x => x.InternalId == extUser.ManagerInternalId);
                    if (mng?.Unauthorized == true)
                        errors.Add(EtlErrorType.ManagerUnauthorized);
                }
            }
        }
        private void ValidateUnauthorized(EtlIndividualModel extUser, ref List<EtlErrorType> errors)
        {
            // Each unauthorized flag maps to its own code, so a row failing both filters gets two.
            if (extUser.UnauthorizedHierarchy)
            {
                errors.Add(EtlErrorType.UnauthorizedHierarchy);
            }
            if (extUser.UnauthorizedEmail)
            {
                errors.Add(EtlErrorType.UnauthorizedEmail);
            }
        }
    }
}
