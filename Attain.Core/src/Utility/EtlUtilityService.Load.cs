/*
 * Runs the load stage for one extract and creates new individuals with linked accounts. LoadAsync
 * gathers the ignored logins, turns the extract's transformed rows into per-individual entries and
 * sets aside rows with a bad InternalId. It then builds the deactivate, create and update lists in
 * that order, since the latter two take the deactivations as input. After ProcessEtlChanges it
 * flags failed rows, runs the deactivation sweep, writes logs and saves. LoadCreatesAsync builds
 * an IndModel for each pending create row and returns whether any was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

using Hangfire;
using System.Linq.Expressions;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Attain.Contract.Models;
using String = System.String;

using System.Transactions;

using CsvHelper;
using Newtonsoft.Json;
using Attain.Storage.Entities;
using System.Security.Cryptography;
using System.Security.Claims;
using CsvHelper.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Attain.Contract.SettingRefs;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        public async Task<DateTime> LoadAsync(int extractId) {
            // Captured before any work and returned to the caller.
            var startTime = DateTime.UtcNow;
            
            // Ignored logins come from the comma-separated EtlIgnoredAccounts setting, trimmed,
            // lowercased and with blanks dropped; for example, ' SvcA , ,svcB' gives svca and
            // svcb. An unset setting gives an empty list. Logins of accounts marked IgnoreEtl are
            // then added in lowercase.
            var ignoredAccounts = Db.Set<REFSetting>().GetSetting<string>(x => x.EtlIgnoredAccounts)?
                .Split(',')
                .Select(x => x.Trim().ToLower())
                .Where(x => !string.IsNullOrEmpty(x))
                .ToList() ?? new();

            ignoredAccounts.AddRange(Db.Set<CORAccount>().Where(x => x.IgnoreEtl).Select(x => x.Login).ToList().Select(x => x.ToLower()));
            
            var parsedRows = Db.Set<EXTTransform>()
                .Where(x => x.ExtractId == extractId)
                .ToList();
            var feeds = PivotIndividualEntry(parsedRows);

            // Rows whose InternalId is empty or contains a space are kept out of merging and
            // classification and are only passed to LogErrors.
            var errors = feeds.Where(x => string.IsNullOrEmpty(x.InternalId) || x.InternalId.Contains(" ")).ToList();
            MergeFeedWithAccounts(feeds.Except(errors), extractId);

            var foundFeeds = feeds.Except(errors).ToList();
            var unauth = GetUnauthorized(foundFeeds);

            // The InternalId of every stored link, passed to all three list builders; GetCreates
            // and GetUpdates use it to tell creates from updates.
            var existingAccessedExtReferences = Db.Set<EXTUserToAccount>().Select(x => x.InternalId).ToList();

            var adminReferences = Db.Set<CORAccount>()
                .Where(x => x.Role.Mask.HasFlag(Role.Administrator))
                .Select(x => x.Login)
                .ToList();

            var deactivates = GetDeactivates(foundFeeds, ignoredAccounts, existingAccessedExtReferences);
            var creates = GetCreates(foundFeeds, existingAccessedExtReferences, deactivates, ignoredAccounts);
            var updates = GetUpdates(foundFeeds, existingAccessedExtReferences, deactivates, ignoredAccounts);

            await ProcessEtlChanges(deactivates, creates, updates, foundFeeds, extractId);

            // MarkEtlIssues and the first pass of DeactivateAccounts act only on rows whose Status
            // is Error, so they are placed after ProcessEtlChanges.
            MarkEtlIssues(deactivates, extractId, "deactivate-error");
            MarkEtlIssues(updates, extractId, "update-error");

            DeactivateAccounts(deactivates, updates, extractId);
            LogManualLockOuts(extractId);   
            LogErrors(deactivates, updates, creates, errors, unauth, ignoredAccounts, adminReferences, extractId);
             

            // Final save for anything still tracked after the steps above.
            await Db.SaveChangesAsync();

            return startTime;
        }

        private async Task<bool> LoadCreatesAsync(ICollection<EtlIndividualModel> creates, int extractId, bool process) {

            // Both settings are read once per call and applied to every row.
            var activateOnLoad = Db.Set<REFSetting>().GetSetting<bool>(x => x.EtlActivateAccounts);
            var setAccLiveDateAuto = Db.Set<REFSetting>().GetSetting<bool>(x => x.SetAccLiveDateAuto);
            
            foreach (var item in creates.Where(x => x.Status != EtlStatus.Error && x.Status != EtlStatus.Loaded)) {
                try {
                    
                    // A Visible value other than "0", including null, makes the individual active
                    // and is also passed to CreateAsync. The account starts active only when
                    // EtlActivateAccounts is on, and it gets the license with InternalRef "20". It
                    // gets the current UTC time as LiveDate only when SetAccLiveDateAuto is on.
                    var model = new IndModel {
                        Type = "ind",
                        FirstName = item.FirstName,
                        LastName = item.LastName,
                        PreferredName = item.DisplayName.NullIfEmpty(),
                        Prefix = item.NamePrefix.NullIfEmpty(),
                        Suffix = item.NameSuffix.NullIfEmpty(),
                        Active = item.Visible != "0",
                        HasLinkedAccount = true,
                        HasLinkedIdentity = true,
                        
                        LinkedAccount = new AccountModel() {
                            AccName  = item.Email,
                            AccPassword = "",
                            Active = activateOnLoad ? true : false,
                            IdentityActive = true,
                            IdentityExclusive = true,
                            Identity = item.Login,
                            InternalId = item.InternalId,
                            Licenses = new List<LicenseItemModel>(){
                                Db.Set<REFLicense>().Where(x => x.InternalRef == "20" ).SingleOrDefault().ToItemModel(Db)
                            },
                            LiveDate = setAccLiveDateAuto ? DateTime.UtcNow : null,
                            LiveDateRequiresApproval = true
                        }
                    };

                    if(!string.IsNullOrWhiteSpace(item.ManagerInternalId) && item.Status != EtlStatus.Error) {

                        // The manager's individual is found through the link for the manager's
                        // InternalId and attached as the parent in a manages link.
                        model.IndLinks = new List<IndItemLinkedModel>(){
                            new IndItemLinkedModel {
                                Id = Db.Set<EXTUserToAccount>().Include(x => x.Account).ThenInclude(x => x.Ind).FirstOrDefault(x => x.InternalId == item.ManagerInternalId).Account.Ind.Id,
                                LinkType = "manages",
                                LinkSide = "parent"
                            }
                        };
                    }

                    await Utility.Individuals.CreateAsync(model, item.Visible != "0", false);
                    
                    // Reached only when CreateAsync does not throw. The row becomes Loaded and
                    // process becomes true, so the method returns true if any row was created or
                    // the caller passed true.
                    process = true;
                    
                    item.Status = EtlStatus.Loaded;
                    
                    ExtLog("create-info", $"Created user {model.FirstName} {model.LastName} with associate_id: {item.InternalId}.", extractId, item.RowId);
                    model = null;
                    
                } 
                catch (ValidationException err) {
                        
                    // A logging failure is swallowed, so the row is still marked Error and later
                    // calls skip it.
                    try {
                        
                        LogInternalValidationError(err, item, extractId, "create-error");
                        Log.Error(err, "");
                    }
                    catch {};
                    
                    item.Status = EtlStatus.Error;
                    continue;
                }
                catch (Exception err) {

                    try {
                        
                        LogInternalError(err, item, extractId, "create-error");
                        Log.Error(err, "");
                    }
                    catch {};

                    item.Status = EtlStatus.Error;
                }
            }

            return process;
        }
    }
}
