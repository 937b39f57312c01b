using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Core.Services;
using Attain.Storage.Entities;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Attain.Core.Utility
{
    /// <summary>
    /// Service for ETL extracts utilities.
    /// </summary>
    [ServiceExport(typeof(IEtlUtilityService), typeof(IUtilityService))]
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        private readonly CsvConfiguration _csvConfig;
        private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
        private AccountAuthenticator _authenticator;
        private Regex _loginRegex;

        private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

        public EtlUtilityService(CoreDependencies coreDependencies, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory) : base(coreDependencies)
        {
            _csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                // Configure CsvHelper to match header names case-insensitively so that we
                // can allow any field order in the file.
                PrepareHeaderForMatch = match => match.Header.ToLower()
            };

            _attainSettingsProviderFactory = attainSettingsProviderFactory;
        }

        #region INSTANCE METHODS

        /// <summary>
        /// Performs ETL processing on the specified CSV data buffer.
        /// </summary>
        /// <param name="data">The source data in CSV format.</param>
        /// <param name="uri">The source filename. Only used for logging purposes.</param>
        /// <param name="source">The source of the extract file.</param>
        /// <returns>The primary key of the created extract record.</returns>
        [LogBefore("perform ETL")]
        public async Task<int> PerformETLAsync(byte[] data, string uri, ExtractSource source)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            var etl_enable = Db.Set<REFSetting>().GetSetting<bool>(x => x.EtlEnable);
            if (!etl_enable)
            {
                Log.Warning("RALDEDEX: ETL attempted to start but is disabled in site settings.");
                return 0;
            }

            string cid = Utils.GenerateCidWithSpace();

            // 1. Create the extract
            EXTExtract extract = await ExtractAsync(data, uri, source);

            // 2. Transform, this produces the transform records

            int totalRecords = await TransformAsync(extract.Id, extract.Content);
            if (totalRecords > 0)
            {
                // 3. Load the transformed data into the relevant tables.
                await LoadAsync(extract.Id);

                // 4. Finalize relations
                await Utility.Security.RebuildIndToIndInheritanceAsync();
            }


            // 5. Finalize the extract and save it
            sw.Stop();

            extract.TotalTime = sw.Elapsed.TotalSeconds;
            extract.TotalRecords = totalRecords;

            extract.RecordErrors = Db.Set<EXTLog>().Count(x => x.ExtractId == extract.Id && 
                (
                    x.Kind == "file-error" || x.Kind == "line-error" || x.Kind == "field-error"
                ));
            extract.ValidationErrors = Db.Set<EXTLog>().Count(x => x.ExtractId == extract.Id && 
                (
                    x.Kind == "create-error" || x.Kind == "update-error" || x.Kind == "deactivate-error" || x.Kind == "reactivate-error" ||  x.Kind == "unauthorized-error"
                ));
            
            await Db.SaveChangesAsync();

            return extract.Id;
        }

        /// <summary>
        /// Creates the database entities for an ETL extract operation based on the specified CSV data.
        /// </summary>
        /// <param name="data">The source data in CSV format.</param>
        /// <param name="relativeUrl">The URL of the CSV data source. Only used for logging purposes, and is otherwise ignored.</param>
        /// <param name="extractSource">The source of the extract file.</param>
        [LogBefore("create ETL extract")]
        private async Task<EXTExtract> ExtractAsync(byte[] data, string relativeUrl, ExtractSource extractSource)
        {
            long MAX_FILE_SIZE = 48 * 1024 * 1024; // 48 MB
            long fileSize = data.LongCount();
            if (fileSize > MAX_FILE_SIZE)
            {
               
                throw new AttainException($"The ETL file is too big. Maximum size is {48} MB.");
            }

            EXTExtract extract = new EXTExtract()
            {
                Size = fileSize,
                Source = extractSource,
                Time = DateTime.UtcNow,
                Uri = relativeUrl,
                Content = Encoding.UTF8.GetString(data)
            };
            var entity = Db.Set<EXTExtract>().Add(extract);
            await Db.SaveChangesAsync();

            return entity.Entity;
        }


        /// <summary>
        /// Transforms an extract.
        /// </summary>
        /// <param name="extractId">The PrimaryKey of the extract.</param>
        /// <param name="csvData">The source data in CSV format.</param>
        [LogBefore("transform ETL data")]
        private async Task<int> TransformAsync(int extractId, string csvData)
        {
            // ValidateFile
            if (csvData == null || csvData.Length == 0)
            {
                ExtLog("file-error", "The file is empty.", extractId, 0);
                return 0;
            }
            string[] csvLines = csvData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (csvLines.Length == 0 || csvLines.Length == 1) // check if only the header is present too.
            {
                ExtLog("file-error", "The file is empty.", extractId, 0);
                return 0;
            }

            int totalRecords = 0;

            using (MemoryStream resStream = new MemoryStream(Encoding.UTF8.GetBytes(csvData)))
            {
                using (StreamReader reader = new StreamReader(resStream))
                {
                    using (CsvReader csv = new CsvReader(reader, _csvConfig))
                    {

                        csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(""); // EtlRecord model doesn't like NULL by default, whereas an empty string is valid.
                        csv.Context.RegisterClassMap<EtlRecordMap>();

                        // Move to the first line of data
                        int lineNumber = 1; // A 1-based counter, used to track the physical line of the file for reporting purposes.
                        List<string> fieldNames = new List<string>();
                        try
                        {
                            if (csv.Read())
                            {
                                if (csv.ReadHeader())
                                {
                                    csv.ValidateHeader<EtlRecord>();

                                    // Cache the valid ones...
                                    fieldNames = csv.HeaderRecord
                                        .Select(h => h.ToLower())
                                        .Where(h => EtlRecordMap.VALID_FIELDS.Contains(h))
                                        .ToList();

                                    // Validate
                                    if (fieldNames.Count == 0)
                                    {
                                        ExtLog("file-error", "The file header is invalid. No field names detected.", extractId, 0);
                                        return 0;
                                    }

                                    var dbFieldNames = Db.Set<EXTFieldName>().ToList().Select(x => x.Name.ToLower()).ToList();
                                    var newItems = fieldNames.Except(dbFieldNames);
                                    foreach (var item in newItems)
                                    {
                                        Db.Set<EXTFieldName>().Add(new EXTFieldName { Name = item, Time = DateTime.UtcNow });
                                    }
                                    await Db.SaveChangesAsync();
                                }
                                else
                                {
                                    ExtLog("file-error", "The file header is missing.", extractId, 0);
                                    return 0;
                                }

                            }

                            // Cache the fieldNames DB entities so we don't have to query for these repeatedly in the import loop.
                            // Match the fieldnames in the CSV file against the database field names
                            List<EXTFieldName> fieldNameItems = Db.Set<EXTFieldName>().ToList().Where(fn => fieldNames.Contains(fn.Name.ToLower())).ToList();

                            // Create a mapping between the fieldnames and the method used to resolve the field value (from the record model).
                            ClassMap recordMap = csv.Context.Maps.Find<EtlRecord>();
                            var fieldMaps = fieldNames
                                .Select(fn => new { FieldName = fn, FieldMap = recordMap.MemberMaps.FirstOrDefault(m => m.Data.Names.Contains(fn)) })
                                .Where(m => m.FieldMap != null)
                                .ToDictionary(m => m.FieldName, m => m.FieldMap);

                            // Import each row using the generic record class to interpret
                            while (csv.Read())
                            {
                                try
                                {
                                    lineNumber++;

                                    // Resolve the EtlRecord
                                    var record = csv.GetRecord<EtlRecord>();
                                    foreach (var fmap in fieldMaps)
                                    {
                                        // Create a Transform record for each field defined in the record class.
                                        string fieldName = fmap.Key;
                                        string fieldValue = ((fmap.Value.Data.Member as System.Reflection.PropertyInfo)
                                            .GetMethod.Invoke(record, null) ?? fmap.Value.Data.Default)
                                            ?.ToString() ?? string.Empty;

                                        EXTTransform transformItem = new EXTTransform
                                        {
                                            Category = (TransformCategory)0, // NONE means the transform has not yet been processed at all.
                                            ExtractId = extractId,
                                            FieldNameId = fieldNameItems.FirstOrDefault(f => f.Name.ToLower() == fieldName)?.Id ?? 0, // 0 means not defined in our DB fieldnames list.
                                            FieldValue = fieldValue.Trim(),
                                            RowNumber = lineNumber,
                                            Time = DateTime.UtcNow // Set for it to be easier to organize as created before or after import
                                        };

                                        Db.Set<EXTTransform>().Add(transformItem);
                                    }
                                }
                                catch (CsvHelper.MissingFieldException ex)
                                {
                                    // Report error, skip record.
                                    ExtLog("line-error",
                                        $"Line {lineNumber} is not valid: {csv.Parser.RawRecord?.TrimEnd()}. {ex.GetType().Name}] {ex.Message.Split(new[] { "\r\n" }, StringSplitOptions.None)[0]}",
                                        extractId,
                                        lineNumber);
                                }
                                catch (CsvHelperException ex)
                                {
                                    // Report error, skip record.
                                    ExtLog("line-error",
                                        $"Line {lineNumber} is not valid: {csv.Parser.RawRecord?.TrimEnd()}. {ex.GetType().Name}] {ex.Message}",
                                        extractId,
                                        lineNumber);
                                }
                            }
                            await Db.SaveChangesAsync();
                        }
                        catch (HeaderValidationException ex)
                        {
                            ExtLog("file-error", "The file header is not valid: " + ex.Message.Split(new[] { "\r\n" }, StringSplitOptions.None)[0], extractId, 0);
                            return 0;
                        }
                        catch (Exception ex)
                        {
                            ExtLog("file-error", "Error parsing the file: " + ex.Message.Split(new[] { "\r\n" }, StringSplitOptions.None)[0], extractId, 0);
                            return 0;
                        }
                        await Db.SaveChangesAsync();

                        totalRecords = lineNumber - 1;
                    }
                }
            }

            return totalRecords;
        }

        private async Task ProcessEtlChanges(
            List<EtlIndividualModel> deactivates,
            List<EtlIndividualModel> creates,
            List<EtlIndividualModel> updates,
            List<EtlIndividualModel> extUsers,
            int extractId)
        {
            bool keepGoing = true;
            while(keepGoing)
            {
                // The following methods return true if some work was done which changes user data, which 
                // could possibly mean new records may have been updated to now pass validation.

                keepGoing = false;

                ValidateDeactivates(deactivates);
                keepGoing = await LoadDeactivatesAsync(deactivates, extractId, keepGoing);

                ValidateUpdates(updates, extUsers);
                keepGoing = await LoadUpdatesAsync(updates, extractId, keepGoing);

                ValidateCreates(creates, extUsers);
                keepGoing = await LoadCreatesAsync(creates, extractId, keepGoing);
            }
        }
        #endregion
    }
}
