/*
 * Writes ETL progress and error entries to the EXTLog table and decides whether a feed may
 * overwrite an individual's manager. Every entry is saved at once through one of two ExtLog
 * overloads. The first stores an optional account id and name as JSON and leaves ErrorCode empty;
 * the second stores the numeric EtlErrorType as ErrorCode. CanEtlSetManager reads these entries
 * back: it compares the feed's manager with the most recent earlier row for the same associate id
 * that has no log or a log without an error code. LogErrors turns the Error statuses and Errors
 * lists set during validation into entries, plus summary lines for ignored, unauthorized,
 * administrator and locked-out accounts.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Text.RegularExpressions;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        /// <summary>
        /// Returns true when the feed's manager may be written, and always allows it when manual
        /// override is disabled or the extract id is below 2. Otherwise it allows the change only
        /// if the stored manager_id differs from the feed. Example: if the last qualifying row had
        /// manager X and the feed still says X, it returns false and a manager set by hand is kept;
        /// if the feed now says Y, it returns true.
        /// </summary>
        private bool CanEtlSetManager(int extractId, EtlIndividualModel item)
        {
            if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.EtlEnableManualManagerOverride))
            {
                // no checks on manager override
                Log.Info($"RALDEDEX: Manual manager override disabled. ETL is changing the manager to whatever is in the feed. (User: {item.Email}, Manager: {item.ManagerInternalId})");
                return true;
            }

            if (extractId < 2)
            {
                return true;
            }

            // This is a left join of transforms to logs on extract id and row number;
            // DefaultIfEmpty keeps transforms with no log, giving x.l == null. A row with several
            // logs appears once per log, so one entry without an error code is enough for the row
            // to qualify.
            var correctEtls = Db.Set<EXTTransform>()
                .GroupJoin(Db.Set<EXTLog>(), t => new { ExtractId = (int)t.ExtractId, RowNo = (int?)t.RowNumber }, l => new { ExtractId = (int)l.ExtractId, RowNo = (int?)l.RowNumber },
                    (t, l) => new { t, l })
                .SelectMany(ab => ab.l.DefaultIfEmpty(), (t, l) => new { t.t, l })
                .Where(x => x.t.FieldName.Name == "associate_id" && x.t.FieldValue == item.InternalId &&
                    x.t.ExtractId < extractId && (x.l == null || x.l.ErrorCode == null))
                .OrderByDescending(x => x.t.ExtractId)
                .FirstOrDefault();


            if (correctEtls != null)
            {
                // use the last successful transfer as definitive source

                var correctManager = Db.Set<EXTTransform>()
                    .FirstOrDefault(x => x.ExtractId == correctEtls.t.ExtractId && x.FieldName.Name == "manager_id" &&
                        x.RowNumber == correctEtls.t.RowNumber);

                // A missing stored manager_id compares as null, so it allows any non-null feed
                // manager and blocks a null one.
                return correctManager?.FieldValue != item.ManagerInternalId;
            }

            // No earlier qualifying row exists for this associate id, so the feed value is taken.
            return true;
        }

        /// <summary>
        /// Only keys whose arguments are given appear in the JSON: accountId 42 alone gives
        /// {"AccountId":42}, and no arguments give {}. SaveChanges runs on the shared context, so
        /// any other pending tracked changes are committed together with the entry.
        /// </summary>
        private void ExtLog(string kind, string message, int extractId, int rowNumber, int? accountId = null, string? accountName = null)
        {
            dynamic details = new ExpandoObject();

            if (accountId != null)
            {
                details.AccountId = accountId.Value;
            }

            if(accountName != null)
            {
                details.AccountName = accountName;
            }

            var detailsJSON = JsonConvert.SerializeObject(details);

            Db.Set<EXTLog>().Add(new EXTLog
            {
                ExtractId = extractId,
                Time = DateTime.UtcNow,
                Kind = kind,
                Message = message,
                RowNumber = rowNumber,
                JsonData = detailsJSON
            });
            Db.SaveChanges();
        }

        /// <summary>
        /// The message joins the exception and up to two inner exception messages, prefixed with
        /// the row's associate id, and it is written with the Internal error code.
        /// </summary>
        private void LogInternalError(Exception ex, EtlIndividualModel item, int extractId, string errorKind)
        {
            ExtLog(errorKind, $"[{"associate_id"} {item.InternalId}]: {ex.Message}{("; " + ex.InnerException?.Message)}{("; " + ex.InnerException?.InnerException?.Message)}",
                extractId, item.RowId, EtlErrorType.Internal);
        }

        /// <summary>
        /// Each validation message is followed by a comma, so errors A and B produce "A,B,".
        /// </summary>
        private void LogInternalValidationError(ValidationException ex, EtlIndividualModel item, int extractId, string errorKind)
        {
            string validationError = "";
            foreach (ValidationErrorModel? x in ex.Errors)
            {
                validationError += x.Message + ",";
            }

            ExtLog(errorKind, $"[{"associate_id"} {item.InternalId}]: Internal Validation: {validationError}", extractId, item.RowId, EtlErrorType.Internal);
        }

        private void ExtLog(string kind, string message, int extractId, int rowNumber, EtlErrorType errType, int? accountId = null)
        {
            // JsonData is null rather than {} when no account id is given; ErrorCode holds the
            // enum's numeric value as text.
            var details = accountId == null ? null : JsonConvert.SerializeObject(new { AccountId = accountId.Value });

            Db.Set<EXTLog>().Add(new EXTLog
            {
                ExtractId = extractId,
                Time = DateTime.UtcNow,
                Kind = kind,
                Message = message,
                ErrorCode = ((int)errType).ToString(),
                RowNumber = rowNumber,
                JsonData = details
            });
            Db.SaveChanges();
        }

        /// <summary>
        /// Error entries for deactivates, updates and creates come from each item's Errors list,
        /// one entry per code. Unknown and unauthorized rows are logged unconditionally.
        /// Account-level and summary entries use row number 0.
        /// </summary>
        [LogBefore("log ETL errors")]
        private void LogErrors(ICollection<EtlIndividualModel> deactivates, ICollection<EtlIndividualModel> updates, ICollection<EtlIndividualModel> creates,
            ICollection<EtlIndividualModel> unknowns, ICollection<EtlIndividualModel> unauthorized, ICollection<string> ignoredEmails,
            ICollection<string> admins, int extractId)
        {
            foreach (var item in deactivates.Where(x => x.Status == EtlStatus.Error))
            {
                foreach (var err in item.Errors)
                {
                    ExtLog("deactivate-error", ErrorCodeToMessage(err), extractId, item.RowId, err, accountId: item.AccountId);
                }
            }

            foreach (var item in updates.Where(x => x.Status == EtlStatus.Error))
            {
                foreach (var err in item.Errors)
                {
                    ExtLog(item.Mode == EtlMode.Reactivate ? "reactivate-error" : "update-error", ErrorCodeToMessage(err), extractId, item.RowId, err);
                }
            }

            foreach (var item in creates.Where(x => x.Status == EtlStatus.Error))
            {
                foreach (var err in item.Errors)
                {
                    ExtLog("create-error", ErrorCodeToMessage(err), extractId, item.RowId, err);
                }
            }

            foreach (var item in unknowns)
            {
                ExtLog("field-error", $"Field {"associate_id"} is not valid in line {item.RowId}: {item.InternalId}", extractId, item.RowId, EtlErrorType.InternalIdInvalid);
            }

            foreach (var item in unauthorized)
            {
                // The email flag takes precedence over the hierarchy flag when both are set. These
                // entries go through the first overload, so they carry no error code.
                ExtLog("unauthorized-error", item.UnauthorizedEmail ? "Unauthorized Email" :
                    item.UnauthorizedHierarchy ? "Unauthorized Hierarchy" : "Unauthorized", extractId, item.RowId);
            }

            // Pending means the lock time has passed and the account is inactive; the warning
            // query below means the lock time is in the future and the account is still active.
            // Accounts flagged IgnoreEtl are left out of both.
            var manualLockOutPending = Db.Set<CORAccount>().Where(x => x.ManualLockTime != null && x.ManualLockTime <= DateTime.UtcNow && !x.Active && !x.IgnoreEtl)
                .Select(x => new Tuple<AccountBasicModel, DateTime>(new AccountBasicModel
                {
                    AccId = x.Id,
                    AccName = x.Login
                }, x.ManualLockTime!.Value)).ToList();

            var manualLockOutWarning = Db.Set<CORAccount>().Where(x => x.ManualLockTime != null && x.ManualLockTime > DateTime.UtcNow && x.Active && !x.IgnoreEtl)
                .Select(x => new Tuple<AccountBasicModel, DateTime>(new AccountBasicModel
                {
                    AccId = x.Id,
                    AccName = x.Login
                }, x.ManualLockTime!.Value)).ToList();

            foreach (var item in manualLockOutPending)
            {
                // Dates are formatted with the en-US culture, so the month abbreviation does not
                // depend on the server culture. The entry carries the account id and login in its
                // JSON data.
                ExtLog("manual-error", "The account doesn't exist in the feed and is locked out since " + item.Item2.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
                    + ". You can renew in user profile.", extractId, 0, item.Item1.AccId, item.Item1.AccName);
            }

            foreach (var item in manualLockOutWarning)
            {
                ExtLog("manual-error", "The account doesn't exist in the feed and will be locked out on " + item.Item2.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
                    + ". You can renew in user profile.", extractId, 0, item.Item1.AccId, item.Item1.AccName);
            }

            // Log ignored accounts
            if (ignoredEmails.Count > 0)
            {
                ExtLog("ignored-accounts", "The following accounts are ignored by RALDEDEX: " + String.Join(", ", ignoredEmails), extractId, 0);
            }

            // Log user with unauthorized emails
            var unauthorizedEmails = unauthorized.Where(x => x.UnauthorizedEmail).Select(x => x.Email).ToList();
            if (unauthorizedEmails.Count > 0) {
                ExtLog("unauthorized-email", "The following accounts doesn't qualify to Email Filter and are unauthorized for further processing: " + String.Join(", ", unauthorizedEmails), extractId, 0);
            }

            // Log user with unauthorized Hierarchy
            var unauthorizedHierarchy = unauthorized.Where(x => x.UnauthorizedHierarchy).Select(x => x.Email).ToList();
            if (unauthorizedHierarchy.Count > 0) {
                ExtLog("unauthorized-hierarchy", "The following accounts doesn't qualify to Hierarchy Filter and are unauthorized for further processing: " + String.Join(", ", unauthorizedHierarchy), extractId, 0);
            }

            // Log System administrators
            if (admins.Count > 0)
            {
                ExtLog("admin-accounts", "The following accounts are System Administrators and are ignored by RALDEDEX: " + String.Join(", ", admins), extractId, 0);
            }
        }

        /// <summary>
        /// Writes only to the application log, not to EXTLog, listing accounts whose lock time has
        /// passed but which are still active.
        /// </summary>
        private void LogManualLockOuts(int extractId)
        {
            var stillActive = Db.Set<CORAccount>().Where(x => x.ManualLockTime != null && x.ManualLockTime <= DateTime.UtcNow && x.Active).ToList();
            if (stillActive.Count > 0)
            {
                Log.Warning("RALDEDEX: The accounts should have been locked out but are still active. Check the data for account Ids: " + String.Join(",", stillActive.Select(x => x.Id)) + ".");
            }
        }

        /// <summary>
        /// Inserts a space before each capital letter and trims the leading one, so
        /// NoManagerToMoveAchievements becomes "No Manager To Move Achievements".
        /// </summary>
        private string ErrorCodeToMessage(EtlErrorType errType)
        {
            return Regex.Replace(errType.ToString(), "([A-Z])", " $1", RegexOptions.Compiled).Trim();
        }
    }
}
