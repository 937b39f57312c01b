/*
 * Enforces configurable size limits on working sets. GetWorkingSetLimitsAsync reads the record,
 * source and character caps and the safeguard switch, and both validators use them.
 * ValidateAssemblyRequestAsync checks requested source ids and a token budget against the database
 * and reports problems as messages. ValidateWorkingSetSizeAsync checks counts against the caps,
 * and TrimWorkingSetToLimitsAsync uses its result to shrink a package in place. Trimming removes
 * whole sources and records first, then full texts, trailing records and trailing sources,
 * recounting characters after each step.
 */
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Core.Services;
using Attain.Module.Sources.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Core.Utility
{
    /// <summary>
    /// Guardrails for working sets: reads the performance-safeguard limits (sources*perf-*), checks
    /// assembly requests and assembled sizes against them, and trims a package that exceeds them.
    /// </summary>
    [ServiceExport(typeof(IWorkingSetValidationUtilityService), typeof(ISourcesCoreUtilityService))]
    [ServiceFilter]
    public class WorkingSetValidationUtilityService : SourcesCoreUtilityService, IWorkingSetValidationUtilityService
    {
        /// <summary>
        /// These names are what ValidateWorkingSetSizeAsync adds to ViolatedLimits for each cap
        /// that is exceeded.
        /// </summary>
        private const string MaxRecordsLimit = "MaxRecords";
        private const string MaxSourcesLimit = "MaxSources";
        private const string MaxCharactersLimit = "MaxCharacters";

        public WorkingSetValidationUtilityService(SourcesCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        #region api methods

        /// <summary>
        /// Only an empty request, a non-positive budget or unknown ids make the result invalid. Too
        /// many sources, sources without chunks and a budget overrun are added as violations but
        /// leave IsValid true.
        /// </summary>
        [LogBefore("validate working set assembly request")]
        public async Task<AssemblyRequestValidationResult> ValidateAssemblyRequestAsync(
            IReadOnlyCollection<int> sourceIds,
            int tokenBudget,
            CancellationToken cancellationToken = default)
        {
            var violations = new List<string>();
            var invalidSourceIds = new List<int>();
            // A null collection counts as an empty request. Duplicates are removed so each id is
            // checked and reported once.
            var requested = (sourceIds ?? Array.Empty<int>()).Distinct().ToList();

            if (requested.Count == 0)
                violations.Add("No sources were requested.");

            if (tokenBudget <= 0)
                violations.Add($"Token budget must be greater than zero (was {tokenBudget}).");

            // Non-positive ids are rejected straight away and never reach the database query.
            invalidSourceIds.AddRange(requested.Where(id => id <= 0));
            var candidateIds = requested.Where(id => id > 0).ToList();

            var existingIds = await Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => candidateIds.Contains(s.Id))
                .Select(s => s.Id)
                .ToListAsync(cancellationToken);
            // Any candidate without a matching row is invalid; for example, candidates {3, 7, 9}
            // with existing {3, 9} add 7.
            invalidSourceIds.AddRange(candidateIds.Except(existingIds));
            foreach (var id in invalidSourceIds)
                violations.Add($"Source {id} does not exist.");

            var limits = await GetWorkingSetLimitsAsync(cancellationToken);
            // The cap is compared with the count of sources that exist, not with the raw request,
            // and is skipped when safeguards are off.
            if (limits.SafeguardsEnabled && existingIds.Count > limits.MaxSources)
                violations.Add($"{existingIds.Count} sources requested; the working set allows at most {limits.MaxSources}.");

            // Per-source chunk counts and token estimates (stored chunk token count, else chars/4).
            var chunkStats = await Db.Set<SOUArtifactChunk>()
                .AsNoTracking()
                .Where(c => existingIds.Contains(c.ArtifactText.Artifact.SourceId))
                .Select(c => new { c.ArtifactText.Artifact.SourceId, c.TokenCount, Length = c.Text.Length })
                .ToListAsync(cancellationToken);
            // Each chunk contributes its stored token count or, when that is null, its text length
            // divided by four with integer truncation; a 1,003-character chunk with no count adds
            // 250.
            var bySource = chunkStats
                .GroupBy(c => c.SourceId)
                .ToDictionary(
                    g => g.Key,
                    g => (Chunks: g.Count(), Tokens: g.Sum(c => c.TokenCount ?? c.Length / 4)));

            var cumulativeTokens = 0;
            foreach (var id in existingIds)
            {
                // Sources that exist but have no chunk rows add nothing to the running token
                // total.
                if (!bySource.TryGetValue(id, out var stats) || stats.Chunks == 0)
                {
                    violations.Add($"Source {id} has no chunks; only its summaries or description can be used.");
                    continue;
                }
                cumulativeTokens += stats.Tokens;
            }

            // When the budget is not positive the overrun check is skipped, because that case was
            // already reported above.
            if (tokenBudget > 0 && cumulativeTokens > tokenBudget)
                violations.Add($"The requested sources hold an estimated {cumulativeTokens} tokens, more than the budget of {tokenBudget}; content will be reduced to fit.");

            return new AssemblyRequestValidationResult
            {
                IsValid = invalidSourceIds.Count == 0 && requested.Count > 0 && tokenBudget > 0,
                Violations = violations,
                InvalidSourceIds = invalidSourceIds
            };
        }

        [LogBefore("get working set limits")]
        public Task<WorkingSetLimitsModel> GetWorkingSetLimitsAsync(CancellationToken cancellationToken = default)
        {
            // The settings themselves are read synchronously, so this is the only point where
            // cancellation is observed. The settings helper is called on every invocation, with no
            // caching here.
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(new WorkingSetLimitsModel
            {
                MaxRecords = SettingsHelper.GetSetting<int>(Db, "sources*perf-max-working-set-records", 50, Log),
                MaxSources = SettingsHelper.GetSetting<int>(Db, "sources*perf-max-working-set-sources", 100, Log),
                MaxCharacters = SettingsHelper.GetSetting<int>(Db, "sources*perf-max-working-set-chars", 500000, Log),
                SafeguardsEnabled = SettingsHelper.GetSetting<bool>(Db, "sources*perf-safeguards-enabled", true, Log)
            });
        }

        [LogBefore("validate working set size: {recordCount} records, {sourceCount} sources, {totalChars} chars")]
        public async Task<WorkingSetValidationResultModel> ValidateWorkingSetSizeAsync(
            int recordCount,
            int sourceCount,
            int totalChars,
            CancellationToken cancellationToken = default)
        {
            var limits = await GetWorkingSetLimitsAsync(cancellationToken);
            // AppliedLimits is filled in even when the result is valid, so
            // TrimWorkingSetToLimitsAsync can reuse the limits without reading them again.
            var result = new WorkingSetValidationResultModel { IsValid = true, AppliedLimits = limits };
            // With safeguards disabled every size passes, whatever the counts.
            if (!limits.SafeguardsEnabled)
                return result;

            var messages = new List<string>();
            // Each check is strictly greater-than, so a count equal to its limit passes.
            if (recordCount > limits.MaxRecords)
            {
                result.ViolatedLimits.Add(MaxRecordsLimit);
                messages.Add($"{recordCount} records exceed the limit of {limits.MaxRecords}");
            }
            if (sourceCount > limits.MaxSources)
            {
                result.ViolatedLimits.Add(MaxSourcesLimit);
                messages.Add($"{sourceCount} sources exceed the limit of {limits.MaxSources}");
            }
            if (totalChars > limits.MaxCharacters)
            {
                result.ViolatedLimits.Add(MaxCharactersLimit);
                messages.Add($"{totalChars} characters exceed the limit of {limits.MaxCharacters}");
            }

            if (result.ViolatedLimits.Count > 0)
            {
                result.IsValid = false;
                // For example, 60 records against a limit of 50 gives "Working set exceeds its
                // limits: 60 records exceed the limit of 50."
                result.ErrorMessage = "Working set exceeds its limits: " + string.Join("; ", messages) + ".";
            }
            return result;
        }

        [LogBefore("trim working set to limits")]
        public async Task<WorkingSetPackageModel> TrimWorkingSetToLimitsAsync(
            WorkingSetPackageModel package,
            CancellationToken cancellationToken = default)
        {
            // A null package throws before any settings are read.
            ArgumentNullException.ThrowIfNull(package);

            var validation = await ValidateWorkingSetSizeAsync(
                package.Records.Count, package.Sources.Count, CountCharacters(package), cancellationToken);
            // A package that passes, including any package when safeguards are off, is returned as
            // the same unchanged instance.
            if (validation.IsValid)
                return package;

            var limits = validation.AppliedLimits;

            // Count limits: the lists are in priority order, so the tail goes.
            if (package.Sources.Count > limits.MaxSources)
            {
                // RemoveRange starts at index MaxSources. With 120 sources and a limit of 100, the
                // 20 entries at indices 100 to 119 are dropped and counted as excluded.
                var excess = package.Sources.Count - limits.MaxSources;
                package.Sources.RemoveRange(limits.MaxSources, excess);
                package.ExcludedSourceCount += excess;
                package.TruncationReasons.Add($"{excess} source(s) removed to stay within the limit of {limits.MaxSources} sources.");
            }
            if (package.Records.Count > limits.MaxRecords)
            {
                // This works the same way as the source cap, keeping the first MaxRecords records.
                var excess = package.Records.Count - limits.MaxRecords;
                package.Records.RemoveRange(limits.MaxRecords, excess);
                package.ExcludedRecordCount += excess;
                package.TruncationReasons.Add($"{excess} record(s) removed to stay within the limit of {limits.MaxRecords} records.");
            }

            // Character limit: drop full texts first (lowest priority first), then records, then sources.
            var downgraded = 0;
            // The loop walks from the last source towards the first and stops as soon as the
            // recounted total fits. Sources without full text are skipped, and each downgraded
            // source falls back to "Detailed" fidelity if it has a detailed summary, otherwise
            // "Short".
            for (var i = package.Sources.Count - 1; i >= 0 && CountCharacters(package) > limits.MaxCharacters; i--)
            {
                var source = package.Sources[i];
                if (source.FullText == null)
                    continue;
                source.FullText = null;
                source.FullTextTokens = null;
                source.FidelityLevel = source.DetailedSummary != null ? "Detailed" : "Short";
                downgraded++;
            }
            if (downgraded > 0)
                package.TruncationReasons.Add($"Full text of {downgraded} source(s) removed to stay within the limit of {limits.MaxCharacters} characters.");

            var droppedRecords = 0;
            // Records are removed from the end one at a time, and the whole package is recounted
            // after each removal, until it fits or no records remain.
            while (package.Records.Count > 0 && CountCharacters(package) > limits.MaxCharacters)
            {
                package.Records.RemoveAt(package.Records.Count - 1);
                droppedRecords++;
            }
            if (droppedRecords > 0)
            {
                package.ExcludedRecordCount += droppedRecords;
                package.TruncationReasons.Add($"{droppedRecords} record(s) removed to stay within the limit of {limits.MaxCharacters} characters.");
            }

            var droppedSources = 0;
            // Sources are removed last and only while the package still exceeds the limit. This
            // can empty the list if titles, descriptions and summaries alone are too long.
            while (package.Sources.Count > 0 && CountCharacters(package) > limits.MaxCharacters)
            {
                package.Sources.RemoveAt(package.Sources.Count - 1);
                droppedSources++;
            }
            if (droppedSources > 0)
            {
                package.ExcludedSourceCount += droppedSources;
                package.TruncationReasons.Add($"{droppedSources} source(s) removed to stay within the limit of {limits.MaxCharacters} characters.");
            }

            // Records keep only links to sources still in the package.
            var keptSourceIds = package.Sources.Select(s => s.SourceId).ToHashSet();
            // This pruning keeps records from pointing at sources removed by either the count step
            // or the character step.
            foreach (var record in package.Records)
                record.LinkedSourceIds = record.LinkedSourceIds.Where(keptSourceIds.Contains).ToList();

            package.SourceTokens = package.Sources.Sum(SourceTokens);
            package.RecordTokens = package.Records.Sum(RecordTokens);
            package.TotalTokens = package.SourceTokens + package.RecordTokens;
            package.IsTruncated = true;
            // The logged message is the one from the initial validation, so it reports the sizes
            // before trimming.
            Log.Warning(validation.ErrorMessage);
            return package;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Sums every text field of both lists, with a null field counting as zero. Sources include
        /// full text, while records count their detailed content instead.
        /// </summary>
        private static int CountCharacters(WorkingSetPackageModel package)
        {
            return package.Sources.Sum(s => Length(s.Title) + Length(s.Description) + Length(s.ShortSummary)
                                            + Length(s.DetailedSummary) + Length(s.FullText))
                   + package.Records.Sum(r => Length(r.Title) + Length(r.Description) + Length(r.ShortSummary)
                                              + Length(r.DetailedContent));
        }

        private static int Length(string text) => text?.Length ?? 0;

        /// <summary>
        /// Tokens for missing detailed summaries or removed full text count as zero, so downgraded
        /// sources shrink the recalculated SourceTokens total.
        /// </summary>
        private static int SourceTokens(WorkingSetSourceModel source)
            => source.ShortSummaryTokens + (source.DetailedSummaryTokens ?? 0) + (source.FullTextTokens ?? 0);

        /// <summary>
        /// A record's tokens are its short summary plus its detailed content, with a null detailed
        /// count treated as zero.
        /// </summary>
        private static int RecordTokens(WorkingSetRecordModel record)
            => record.ShortSummaryTokens + (record.DetailedContentTokens ?? 0);

        #endregion
    }
}
