/*
 * Builds working-set packages and reports on them by forwarding each call to an injected
 * IWorkingSetAssemblyUtilityService and returning its task unawaited. No state is kept beyond that
 * reference.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Core.Utility;
using Attain.Module.Sources.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(IWorkingSetAssemblyService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class WorkingSetAssemblyService : SourcesCoreService, IWorkingSetAssemblyService
{
      private readonly IWorkingSetAssemblyUtilityService _utility;

      public WorkingSetAssemblyService(SourcesCoreDependencies coreDependencies, IWorkingSetAssemblyUtilityService utility) : base(coreDependencies)
      {
            _utility = utility;
      }

      /// <summary>
      /// A bare call forwards tokenBudget 100000, includeRecords true and changedSince null. C#
      /// binds these defaults at the call site, so callers holding IWorkingSetAssemblyService get
      /// the interface's defaults instead.
      /// </summary>
      public Task<WorkingSetPackageModel> AssembleWorkingSetAsync(int tokenBudget = 100000, bool includeRecords = true, DateTime? changedSince = null, CancellationToken cancellationToken = default)
            => _utility.AssembleWorkingSetAsync(tokenBudget, includeRecords, changedSince, cancellationToken);

      /// <summary>
      /// Takes all its options in one AssembleForRequest object rather than separate arguments, and
      /// passes it on untouched.
      /// </summary>
      public Task<WorkingSetPackageModel> AssembleWorkingSetForSourcesAsync(AssembleForRequest request, CancellationToken cancellationToken = default)
            => _utility.AssembleWorkingSetForSourcesAsync(request, cancellationToken);

      public Task<WorkingSetStatisticsModel> GetWorkingSetStatisticsAsync(CancellationToken cancellationToken = default)
             => _utility.GetWorkingSetStatisticsAsync(cancellationToken);

      public Task<WorkingSetValidationResult> ValidateWorkingSetReadinessAsync(CancellationToken cancellationToken = default)
          => _utility.ValidateWorkingSetReadinessAsync(cancellationToken);

      /// <summary>
      /// Accepts any IEnumerable of ids and forwards it without materializing it, so a lazy
      /// sequence is enumerated, if at all, by the utility.
      /// </summary>
      public Task<IDictionary<int, string>> GetSourceTitlesAsync(IEnumerable<int> sourceIds, CancellationToken cancellationToken = default)
          => _utility.GetSourceTitlesAsync(sourceIds, cancellationToken);
}
