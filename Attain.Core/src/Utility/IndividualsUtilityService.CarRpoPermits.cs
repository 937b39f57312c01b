using Attain.Contract.Models;
using Attain.Contract.Models.EmailMessages;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {
        public async Task<IndItemModel> HandleInsertInd(IndModel ind, bool indActive, bool recalcSecurity)
        {
            return await HandleInsertIndWithValidationAsync(ind, indActive, recalcSecurity, ValidationBehavior.ValidateAndThrow);
        }

        public async Task<IndItemModel> HandleInsertIndWithValidationAsync(IndModel ind, bool indActive, bool recalcSecurity, ValidationBehavior validationBehavior)
        {
            // *** LEGACY AUTH INDIVIDUAL CREATION VIA REJI
            // ########### HANDLED BY RPOForge.Web.Services.IndividualsService.InsertInd in RPOForge ############
            var result = await _individualsService.InsertInd(ind, indActive, recalcSecurity, validationBehavior);

            // *** CHANGE TO NEW AUTH
            if (!ind.IndPrefix.Contains("*"))
            {
                var newIndPrefix = $"*{ind.IndPrefix}";

                IndModel newInd = new()
                {
                    IndFirstName = result.IndFirstName,
                    IndLastName = result.IndLastName,
                    IndPrefix = newIndPrefix,
                    IndMiddleInitial = result.IndMiddleInitial,
                    IndReglyName = result.IndReglyName
                };

                await HandleInsertIndWithValidationAsync(newInd, indActive, recalcSecurity, validationBehavior);
            }

            return result;
        }

        //this is the method thats called by the controller, room for logic here like if indusercode exist 
        //method in datalayer will then delete relationship to current licenses and add the new picked ones from the UI
        public async Task<List<LicenseItemModel>> UpdateLicensesForIndividual(List<int> newLicIds, List<int> existingLicIds, int indId)
        {
            await DML_DeleteLicToIndentityByLicenseIdsAsync(existingLicIds.ToArray(), indId);

            //DML API, matches what the UI sends which is licensenumber
            await DML_DeleteLicAccToIndentityByLicenseIdsAsync(existingLicIds.ToArray(), indId);

            GetAccountIdentityRelationshipByAccountIdByIndId(out AccountIdentity accIdentity, indId);

            // *** IF INDIVIDUAL IS NOT STILL ASSOCIATED WITH ANOTHER ACCOUNT IDENTITY, DETACH IT FROM OUR THE STEWARD ACCOUNT.
            if (accIdentity != null && accIdentity.LicToAccIdentities.Count == 0 && accIdentity.LicAccToIdentities.Count == 0)
            {
                await _dbContext.SaveChangesAsync();
            }

            // *** ADD NEW LICENSES
            await Task.WhenAll(InsertNewLicAncAccForCon(newLicIds.ToArray(), indId));

            // *** RETURN UPDATED LICENSES
            return await DML_GetLicenseByIndId_NewAAAsync(indId);
        }

        public async Task UpdateIndToOrgByOrgId(int orgId, List<int> indIds)
        {
            await ExecuteInTransactionAsync(async (context) =>
            {
                await context.COREntityEntities
                .Where(e => indIds.Contains(e.IndividualId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrganizationId, orgId));

                await context.COREntities
                .Where(x => indIds.Contains(x.IndId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrgId, orgId));

                await context.COREntityContacts
                .Where(c => indIds.Contains(c.IndividualId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrganizationId, orgId));

                await context.Individuals
                .Where(i => indIds.Contains(i.IndId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrgId, orgId));

                await context.CORIndToInds
                .Where(ci => indIds.Contains(ci.IndId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrgId, orgId));

                await context.CORIndToLookups
                .Where(l => indIds.Contains(l.IndId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrgId, orgId));

                await context.COREntities
                .Where(i => indIds.Contains(i.IndId))
                .ExecuteUpdateAsync(x => x.SetProperty(e => e.OrgId, orgId));

                return 1;
            });
        }

        public async Task<bool> CheckUserNameExist(string loginID)
        {
            if (string.IsNullOrEmpty(loginID))
                throw new ArgumentNullException(nameof(loginID));

            var idenfierEntities = await _dbContext.COREntityEntities
                                    .Where(e => e.IdName.ToUpper() == "LOGINID" && e.IdValue.ToUpper() == loginID.ToUpper() && e.DataSourceID == 2) //e.DataSourceID == 2 is the sample datasource
                                    .ToListAsync();

            return idenfierEntities.Count > 0;
        }

        /// <summary>
        /// Gets the final email approval message for a correspondence email and applies token substitutions.
        /// </summary>
        /// <param name="carbonCopyEntity">The CAR entity to retrieve final message for.</param>
        /// <returns>The final email message with tokens substituted, or null if not found.</returns>
        public async Task<string?> GetCARIndFinalEmailMessageAsync(CAREntityQueryModel carbonCopyEntity)
        {
            if (carbonCopyEntity == null)
                throw new ArgumentNullException(nameof(carbonCopyEntity));

            // Query for final email approval action (Result = "FE")
            // Using AsNoTracking for read-only query to improve performance
            var finalEmailAction = await _dbContext.CAREntityActions
                .AsNoTracking()
                .Where(ca => ca.CarId == carbonCopyEntity.CarId && 
                             ca.Result == CarActionResults.FinalEmail)
                .OrderByDescending(ca => ca.DateTimeStamp) // Get most recent if multiple exist
                .FirstOrDefaultAsync();

            if (finalEmailAction == null || string.IsNullOrEmpty(finalEmailAction.Comment))
                return null;

            // *** GENERATE CAR INDIVIDUAL TRACKING ID ***

            var regulatoryOversightId = carbonCopyEntity.RegulatoryOversights
                                            .Select(x => x.RosId)
                                            .FirstOrDefault();

            var carIndividualTrackingId = await GetCarIndividualTrackingId(carbonCopyEntity.CarId, regulatoryOversightId); 

            // Apply token substitution to the final email message
            var processedMessage = ApplyTokenSubstitution(finalEmailAction.Comment, new EmailTokenParams
            {
                ApplicantEmail = carbonCopyEntity.ApplicantContact?.DefaultAccountContactTypeEntity?.EntityValue ?? string.Empty,
                CARIndividualTrackingId = carIndividualTrackingId,
            });

            return processedMessage;
        }

        /// <summary>
        /// calls SP    to generate tracking number in correct format:
        /// e.g: 00064-01-20250619-1621046, for PermitId = 64, carId = 1046, FY = 21, Month =24, date =19
        /// </summary>
        /// <param name="carId"></param>
        /// <returns></returns>
        async Task<string?> GetCarIndividualTrackingId(int carId, int? regulatoryOversightId)
        {
            if (carId <= 0)
                throw new ArgumentOutOfRangeException(nameof(carId));

            var permitIdParam = new Microsoft.Data.SqlClient.SqlParameter("@CARID", System.Data.SqlDbType.Int) { SqlValue = carId };

            var oversightId = new Microsoft.Data.SqlClient.SqlParameter("@ROSID", System.Data.SqlDbType.Int)  { SqlValue = regulatoryOversightId };

            var trackingIdParam = new Microsoft.Data.SqlClient.SqlParameter("@TrackingId", System.Data.SqlDbType.VarChar, 50) { Direction = System.Data.ParameterDirection.Output };

            await _dbContext.Database.ExecuteSqlRawAsync(
                                    "EXEC GetCarIndividualTrackingId @CARID, @ROSID, @TrackingId OUTPUT",
                                    permitIdParam, oversightId, trackingIdParam);

            var trackingId = trackingIdParam?.Value as string ?? "DEFAULTID";

            return trackingId;
        }

        private void GetAccountIdentityRelationshipByAccountIdByIndId(out AccountIdentity accIdentity, int indId)
        {
            accIdentity = _dbContext.AccountIdentities
                        .Include(x => x.LicAccToIdentities)
                            .ThenInclude(lai => lai.LicenseAccount)
                            .ThenInclude(l => l.Lic)
                        .Include(x => x.LicToAccIdentities)
                            .ThenInclude(li => li.License)
                        .FirstOrDefault(x => x.IndividualID == indId && !x.IsDeleted);
        }

        /// <summary>
        /// *** CAR290 GENERATOR AUTHENTICATION CODE HASHING ***
        ///
        /// PURPOSE: Generates a secure 15-character hash that authorizes a third party
        /// to request docket numbers for a specific Regulatory Oversight (RO) record.
        ///
        /// HASH COMPONENTS (combined in this exact order):
        /// 1. PermitId               - Database identifier of the RO record
        /// 2. RegulatoryOversightUID - Unique string identifier for the RO
        /// 3. QTR Number             - Calendar quarter (1, 2, 3, or 4) when created
        /// 4. RQ Name                - Report Quarter name (e.g., "Q4")
        /// 5. RQ Year                - Report Quarter year (e.g., 2025)
        ///
        /// ALGORITHM:
        /// 1. Concatenate all components with no separators: "{PermitId}{UID}{QTR}{RQ}{Year}"
        /// 2. Apply SHA256 cryptographic hash to the combined string
        /// 3. Convert resulting bytes to lowercase hexadecimal (64 characters)
        /// 4. Extract first 15 characters to produce final hash
        ///
        /// SECURITY PROPERTIES:
        /// - Deterministic: Same inputs always produce same hash
        /// - Unpredictable: SHA256 is cryptographically secure (pre-image resistant)
        /// - Unique: Each RO record produces a distinctive hash
        /// - Opaque: No information leakage from the hash itself
        /// - Immutable: Hash changes if ANY component changes (no replay with different reports)
        ///
        /// HASH VALIDATION:
        /// When a third party calls the CAR290 data getter service with an authentication code,
        /// we recalculate the hash using their provided permitID and docket quarter name to
        /// verify the code matches. This confirms they have legitimate authorization.
        /// </summary>
        /// <param name="regulOver">Regulatory Oversight record containing permit ID and UID</param>
        /// <param name="indCar">Report Quarter containing the QTR number</param>
        /// <param name="reportQuarterName">Docket quarter name (e.g., "Q4")</param>
        /// <param name="reportQuarterYear">Docket quarter year (e.g., 2025)</param>
        /// <returns>15-character lowercase hexadecimal hash string</returns>
        public string GetRpoForgeAuthorizationCode(ReglatoryOversightBasic regulOver, CarQuarter indCar, string reportQuarterName, int reportQuarterYear)
        {
            if (regulOver == null)
                throw new ArgumentNullException(nameof(regulOver));
            if (indCar == null)
                throw new ArgumentNullException(nameof(indCar));

            // *** COMBINE COMPONENTS IN THIS EXACT ORDER ***
            // Order is critical: changing order would produce different hashes for same inputs
            var rawString = $"{regulOver.PermitId}{regulOver.UID}{indCar.Qtr}{reportQuarterName}{reportQuarterYear}";

            // *** COMPUTE SHA256 HASH ***
            using (var sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawString));

                // *** CONVERT TO LOWERCASE HEX ***
                // Each byte (0-255) becomes 2 hex digits (00-ff), producing 64 characters total
                string hex = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();

                // *** RETURN FIRST 15 CHARACTERS ***
                // SHA256 produces 64 chars (256 bits); we only need 15 for the auth code
                return hex.Substring(0, 15);
            }
        }

        public async Task<string> GetRpoForgeAuthorizationCode_v2(int permitId, string reportQuarterName, int reportQuarterYear)
        {
            var qReg = new RegulatoryOversightsPostDataQueryModel
            {
                Name = "RegulatoryOversight",
                QRType = "Dynamic",
                ColumnNames = [ nameof(ReglatoryOversightBasic.UID) ],
                FilterClause = $" regulatoryOversightPermitId = '{permitId}'"
            };

            var resultRos = DML_RegulatoryOversightsDynamicSearch<ReglatoryOversightBasic>(qReg, ["permitId", "uid"]);

            String uid = resultRos.First().UID;

            Expression<Func<CarQuarter, bool>> predCarQ = null;
            predCarQ = yy => yy.ReportQuarter.Name == reportQuarterName && yy.ReportQuarter.Year == reportQuarterYear;

            // Navigation property is named ReportQuarter in CarQuarter model
            var carQs = await DML_GetCarQuartersAsync(predCarQ, q => q.Include(q => q.ReportQuarter));
            CarQuarter carQ = carQs.First();

            // *** CHECK IF THE REPORT QUARTER V2 ***
            if (carQ.ReportQuarter == null || carQ.ReportQuarter.RQVersion == null || carQ.ReportQuarter.RQVersion < 2)
            {
                throw new ValidationException("The report quarter specified is not a Version 2 report quarter. Authorization codes are only generated for Version 2 report quarters.");
            }

            // *** COMBINE COMPONENTS IN THIS EXACT ORDER ***
            // Order is critical: changing order would produce different hashes for same inputs
            var rawString = $"{permitId}{uid}{carQ.Qtr}{reportQuarterName}{reportQuarterYear}";

            // *** COMPUTE SHA256 HASH ***
            using (var sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawString));

                // *** CONVERT TO LOWERCASE HEX ***
                // Each byte (0-255) becomes 2 hex digits (00-ff), producing 64 characters total
                string hex = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();

                // *** RETURN FIRST 15 CHARACTERS ***
                // SHA256 produces 64 chars (256 bits); we only need 15 for the auth code
                return hex.Substring(0, 15);
            }
        }

    }
}
