/*
 * Reads the latest extract's log, pivots raw transform rows into one EtlIndividualModel per feed
 * row, and validates those models before they are loaded. The Validate* entry points skip Ignore
 * items, fill each item's Errors with EtlErrorType codes and set Status to Error when any are
 * found. The per-item validators reset Status to default before checking. Checks read the database
 * through the shared Db context and the _authenticator field set by InitializeValidation;
 * ValidateMerge skips its login comparison while that field is null. LogErrors later writes the
 * collected codes to the log.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using CsvHelper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        #region Latest Log
        /// <summary>
        /// The latest extract is chosen by Time, not by Id; with no extract at all, an empty list
        /// is returned.
        /// </summary>
        [LogBefore("get latest log")]
        public async Task<ICollection<EtlLogModel>> GetLatestLogAsync()
        {
            var lastExtract = Db.Set<EXTExtract>().OrderByDescending(x => x.Time).FirstOrDefault();
            if (lastExtract == null)
            {
                return [];
            }

            var lastExtractId = lastExtract.Id;

            var logT = await Db.Set<EXTLog>().Where(x => x.ExtractId == lastExtractId).ToListAsync();

            return logT.Select(x => x.ToModel()).ToList();
        }
        #endregion

        #region Transform
        public ICollection<EtlIndividualModel> PivotIndividualEntry(ICollection<EXTTransform> transforms)
        {
            // Field names are loaded once into a name-to-id map; a duplicate name in the table
            // would make ToDictionary throw.
            var fieldNames = Db.Set<EXTFieldName>().ToList().ToDictionary(x => x.Name, x => x.Id);
            // A field name missing from the table maps to id -1, which matches nothing, so that
            // property stays null. When a row holds the same field twice, the first value in the
            // group wins.
            var GetFieldOrDefault = (IGrouping<int, EXTTransform> g, string fieldName) => g.FirstOrDefault(c => c.FieldNameId == (fieldNames.ContainsKey(fieldName) ? fieldNames[fieldName] : -1))?.FieldValue;

            // Each distinct RowNumber becomes one model, so a feed row spread over many transform
            // records is put back together.
            return transforms
                .GroupBy(c => c.RowNumber)
                .Select(g => ExtTransformToEtlIndividualModel(g, GetFieldOrDefault, fieldNames))
                .ToList();
        }

        private EtlIndividualModel ExtTransformToEtlIndividualModel(IGrouping<int, EXTTransform> g, Func<IGrouping<int, EXTTransform>, string, string?> GetFieldOrDefault, IDictionary<string, int> fieldNames)
        {
            try
            {
                return new()
                {
                    RowId = g.Key,
                    Email = GetFieldOrDefault(g, "email_address"),
                    Login = GetFieldOrDefault(g, "login"),
                    DisplayName = GetFieldOrDefault(g, "display_name"),
                    FirstName = GetFieldOrDefault(g, "first_name"),
                    LastName = GetFieldOrDefault(g, "last_name"),
                    NamePrefix = GetFieldOrDefault(g, "name_prefix"),
                    NameSuffix = GetFieldOrDefault(g, "name_suffix"),
                    InternalId = GetFieldOrDefault(g, "associate_id"),
                    ManagerInternalId = GetFieldOrDefault(g, "manager_id"),
                    Visible = GetFieldOrDefault(g, "visible"),
                };
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with the row number so the failing feed row can be found.
                throw new AttainException($"Error parsing transform record #{g.Key} for ETL. {ex.Message}", ex);
            }
        }
        #endregion

        #region Validation
        private void InitializeValidation()
        {
            // This is null when no ADFS authenticator exists, which turns off the identity checks
            // here and the identity sync in LoadUpdatesAsync.
            _authenticator = Db.Set<AccountAuthenticator>().FirstOrDefault(x => x.Authentication == AuthType.ADFS);
            _loginRegex = new("^[^\\s^\\\\]+\\\\[^\\s^\\\\]+$|^([0-9a-zA-Z]([\\+\\-_\\.][0-9a-zA-Z]+)*)+@(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]*\\.)+[a-zA-Z0-9]{2,17})$");
        }

        [LogBefore("validate ETL deactivates")]
        private void ValidateDeactivates(ICollection<EtlIndividualModel> deactivates)
        {
            // Items marked Ignore keep their existing Errors and Status.
            var actions = deactivates.Where(x => x.Status != EtlStatus.Ignore);

            foreach (var item in actions)
            {
                item.Errors = ValidateDeactivation(item);
                if (item.Errors.Count > 0)
                {
                    item.Status = EtlStatus.Error;
                }
            }
        }

        [LogBefore("validate ETL updates")]
        private void ValidateUpdates(ICollection<EtlIndividualModel> updates, ICollection<EtlIndividualModel> allExtUsers)
        {
            var actions = updates.Where(x => x.Status != EtlStatus.Ignore);

            foreach (var item in actions)
            {
                item.Errors = ValidateUpdate(item, allExtUsers);
                // Rows marked invisible must also pass the deactivation checks; Distinct drops
                // codes reported by both sets.
                if (item.Visible == "0")
                {
                    item.Errors.AddRange(ValidateDeactivation(item));
                    item.Errors = item.Errors.Distinct().ToList();
                }

                if (item.Errors.Count > 0)
                {
                    item.Status = EtlStatus.Error;
                }
            }
        }

        [LogBefore("validate ETL creates")]
        private void ValidateCreates(ICollection<EtlIndividualModel> creates, ICollection<EtlIndividualModel> allExtUsers)
        {
            // Creates already Loaded are skipped as well, so they are not validated again.
            var actions = creates.Where(x => x.Status != EtlStatus.Ignore && x.Status != EtlStatus.Loaded);

            foreach (var item in actions)
            {
                item.Errors = ValidateCreate(item, allExtUsers);
                if (item.Errors.Count > 0)
                {
                    item.Status = EtlStatus.Error;
                }
            }
        }

        [LogBefore("validate ETL merge")]
        private List<EtlErrorType> ValidateMerge(EtlIndividualModel extUser, int accId)
        {
            List<EtlErrorType> errors = [];

            // Status is reset here, but this method never sets Error itself; callers decide from
            // the returned list.
            extUser.Status = default; //default status

            var acc = Db.Set<CORAccount>()
                .Include(x => x.Ind)
                .Where(x => x.Id == accId).FirstOrDefault();

            // A missing account or individual only logs a warning and returns an empty list, so it
            // adds no error.
            if (acc == null || acc.Ind == null)
            {
                Log.Warning($"RALDEDEX: Unexpected null value in EtlValidation.ValidateMerge for Identifier={extUser.InternalId}.");
            }
            else
            {
                // managerIndId is 0 when the feed manager id has no mapping, or when the mapped
                // account has no individual.
                var managerIndId = Db.Set<EXTUserToAccount>()
                    .Include(x => x.Account)
                    .Where(x => x.InternalId == extUser.ManagerInternalId).FirstOrDefault()?
                    .Account?.IndId ?? 0;

                bool legacyRelationshipExists = Db.Set<CORIndToInd>()
                    .Count(
                        x => x.ChildId == acc.IndId
                        && x.ParentId == managerIndId
                        && x.Role.Mask == Role.Manager
                        && x.LinkTypeId == 13)
                         > 0;

                // canBeManager is true only when the individual has no manager link of this type
                // and the feed manager resolved to nothing. ManagerDifferent is raised when
                // neither that nor the exact feed link holds. Example: an existing link to
                // individual 7 with the feed manager resolving to 9 makes both false, so
                // ManagerDifferent is added.
                bool canBeManager = Db.Set<CORIndToInd>().Count(x => x.ChildId == acc.IndId && x.Role.Mask == Role.Manager && x.LinkTypeId == 13) == 0 && managerIndId == 0;

                //individuals are not created
                if (!acc.Ind.FirstName!.Equals(extUser.FirstName, StringComparison.OrdinalIgnoreCase))
                {
                    // Names are compared ignoring case. A null stored first or last name throws,
                    // while a null feed value simply counts as different.
                    errors.Add(EtlErrorType.FirstNameDifferent);
                }

                if (!acc.Ind.LastName!.Equals(extUser.LastName, StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add(EtlErrorType.LastNameDifferent);
                }

                // The stored login is compared with the feed email, not with the feed login.
                if (!acc.Login.Equals(extUser.Email, StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add(EtlErrorType.EmailDifferent);
                }

                if (!canBeManager && !legacyRelationshipExists)
                {
                    errors.Add(EtlErrorType.ManagerDifferent);
                }

                //Because we don't want it to update the UserName to the Identity so we just let CORE take care of it.
                //CORE attempts to update the Identity whenever the account is maintained. Updating the Identity causes ETL to always say the Login has been updated which is really gross. 
                //CORE just takes care of the Identity when the Login is updated. So we want ETL to update the Login if the Identity has changed.
                //This check checks to see if the AccountIdentity doesn't equal the passed in value and if it does then we add it as a change.
                if (_authenticator != null)
                {
                    if (AttainSettings.Authentication?.SingleSignOn ?? false)
                    {
                        if (AttainSettings.Authentication?.UseAdfs ?? false)
                        {
                            // A missing identity row compares as an empty string, so
                            // LoginDifferent is reported for any feed login except an empty one.
                            if (!(Db.Set<AccountIdentity>()
                                .Where(x => x.AccountId == acc.Id && x.AuthenticatorId == _authenticator.Id)
                                .FirstOrDefault()?.Identity?.ToLower() ?? string.Empty)
                                .Equals(extUser.Login, StringComparison.OrdinalIgnoreCase))
                            {
                                errors.Add(EtlErrorType.LoginDifferent);
                            }
                        }
                    }
                }
            }

            // The errors are stored on the item as well as returned.
            extUser.Errors = errors;
            return errors;
        }

        [LogBefore("get ETL hierarchy filters")]
        private List<string> GetHierarchyFilters()
        {
            // A value such as "Sales, ,HR" yields ["sales", "hr"]: entries are lower-cased and
            // trimmed, and blanks are dropped.
            var settings = Db.Set<REFSetting>().GetSetting<string>(x => x.EtlHierarchyEmailFilter).Trim();

            if (!string.IsNullOrWhiteSpace(settings))
            {
                return new(settings.Split(',').Select(x => x.ToLower().Trim()).Where(x => !string.IsNullOrWhiteSpace(x)));
            }

            return [];
        }

        private List<EtlErrorType> ValidateDeactivation(EtlIndividualModel extUser)
        {
            List<EtlErrorType> errors = [];

            extUser.Status = default;//default status

            // Both checks always run, so one row can collect both codes.
            CheckActiveDirectReports(extUser, ref errors);
            CheckActiveManager(extUser, ref errors);

            return errors;
        }

        private List<EtlErrorType> ValidateCreate(EtlIndividualModel extUser, ICollection<EtlIndividualModel> allExtUsers)
        {
            List<EtlErrorType> errors = [];

            extUser.Status = default; //default status

            // Unauthorized rows stop here, so they never receive field errors.
            ValidateUnauthorized(extUser, ref errors);
            if (errors.Count > 0)
            {
                //it's difficult to process the rest here so we end here.
                return errors;
            }

            //These must always have a value.
            ValidateName(extUser, ref errors);
            ValidateEmail(extUser, allExtUsers, ref errors);
            ValidateLogin(extUser, allExtUsers, ref errors);
            ValidateInternalId(extUser, allExtUsers, ref errors);
            ValidateManagerId(extUser, allExtUsers, ref errors);

            return errors;
        }

        private List<EtlErrorType> ValidateUpdate(EtlIndividualModel extUser, ICollection<EtlIndividualModel> allExtUsers)
        {
            List<EtlErrorType> errors = [];

            extUser.Status = default; //default status

            //These must always have a value.
            ValidateName(extUser, ref errors);
            ValidateEmail(extUser, allExtUsers, ref errors);
            ValidateLogin(extUser, allExtUsers, ref errors);
            ValidateInternalId(extUser, allExtUsers, ref errors);
            ValidateManagerId(extUser, allExtUsers, ref errors);
            // Updates also require an existing individual; unlike creates, they get no
            // unauthorized check.
            ValidateIndividual(extUser, ref errors);

            return errors;
        }

        private bool CheckActiveManager(EtlIndividualModel extUser, ref List<EtlErrorType> errors)
        {
            // The achievement check applies only when the deactivation mode is TransferToManager.
            // For other modes, or an item without an individual id, it passes.
            var deactivatedUserAchievementsAction = Db.Set<REFSetting>().GetSetting<int>(x => x.EtlActiveAchDeactivating);

            //No need to continue if we are ignoring
            if (extUser.IndId == null || deactivatedUserAchievementsAction != (int)DeactivateAchievementMode.TransferToManager)
            {
                return true;
            }

            //find ACH in which they are manager
            var active = Db.Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ach)
                .Include(x => x.Ach.Status)
                .Where(x => x.IndId == extUser.IndId && x.Role.Mask == Role.Owner && x.Ach.Status.Open)
                .ToList();

            // These are open achievements where the individual is Owner; each would need another
            // owner once the individual is deactivated.
            if (active.Count > 0)
            {
                var parentRel = Db.Set<CORIndToInd>()
                    .Include(x => x.Parent)
                    .ThenInclude(x => x.Status)
                    .Include(x => x.Role)
                    .Where(x => x.ChildId == extUser.IndId && x.Parent.Status.Open && x.Role.Mask == Role.Manager)
                    .FirstOrDefault();

                // An open Manager-role parent, of any link type, lets the check pass without
                // looking at co-owners.
                var legacyRelationshipExists = parentRel != null;

                if (!legacyRelationshipExists)
                {
                    //We only need to see if there are more than 1 ManaToInds for the ACH otherwise it forces the list of updates and an ACH must have a manager.
                    foreach (var a2i in active)
                    {
                        //Find remaining managers in this ACH to make sure there are at least 2
                        var countMana = Db.Set<CORAchToInd>()
                            .Include(x => x.Ind)
                            .Include(x => x.Ind.Status)
                            .Where(x => x.AchId == a2i.AchId && x.IndId != extUser.IndId && x.Ind.Status.Open && x.Role.Mask == Role.Owner)
                            .Count();

                        // The check fails on the first achievement with no other open owner. For
                        // example, of two open achievements, if only the second lacks another
                        // owner, the error comes from the second and the loop stops there.
                        if (countMana == 0 && !legacyRelationshipExists)
                        {
                            errors.Add(EtlErrorType.NoManagerToMoveAchievements);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool CheckActiveDirectReports(EtlIndividualModel extUser, ref List<EtlErrorType> errors)
        {
            //if extUser can't be found then we can't evaluate its direct reports.
            if (extUser.IndId == null)
            {
                return true;
            }

            // Any link where this individual is the parent and the child is open counts, whatever
            // the role or link type.
            var hasDirectReports = Db.Set<CORIndToInd>()
                .Where(x => x.ParentId == extUser.IndId)
                .Where(x => x.Child.Status.Open)
                .Any();

            if (hasDirectReports)
            {
                errors.Add(EtlErrorType.IndividualHasActiveDirectReports);
                return false;
            }

            return true;
        }

        private void ValidateIndividual(EtlIndividualModel extUser, ref List<EtlErrorType> errors)
        {
            // Because of the `!`, a missing mapping for the associate id throws rather than adding
            // an error.
            if (Db.Set<EXTUserToAccount>().Include(x => x.Account).ThenInclude(x => x.Ind).Where(x => x.InternalId == extUser.InternalId).FirstOrDefault()!.Account.Ind == null)
            {
                errors.Add(EtlErrorType.NoIndividual);
            }
        }

        private void ValidateName(EtlIndividualModel extUser, ref List<EtlErrorType> errors)
        {
            // Whitespace-only names count as empty, and a single EmptyName code covers one or both
            // names missing.
            if (string.IsNullOrWhiteSpace(extUser.FirstName) || string.IsNullOrWhiteSpace(extUser.LastName))
            {
                errors.Add(EtlErrorType.EmptyName);
            }
        }
        #endregion
    }
}
