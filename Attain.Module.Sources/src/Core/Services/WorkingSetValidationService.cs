/*
 * Validates working-set requests and sizes, and trims packages, by forwarding each call to an
 * injected IWorkingSetValidationUtilityService and returning its task unawaited. It also declares
 * AssemblyRequestValidationResult, the result type of ValidateAssemblyRequestAsync.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(IWorkingSetValidationService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class WorkingSetValidationService : SourcesCoreService, IWorkingSetValidationService
{
      private readonly IWorkingSetValidationUtilityService _utility;

      public WorkingSetValidationService(SourcesCoreDependencies coreDependencies, IWorkingSetValidationUtilityService utility) : base(coreDependencies)
      {
            _utility = utility;
      }

      public Task<AssemblyRequestValidationResult> ValidateAssemblyRequestAsync(IReadOnlyCollection<int> sourceIds, int tokenBudget, CancellationToken cancellationToken = default)
            => _utility.ValidateAssemblyRequestAsync(sourceIds, tokenBudget, cancellationToken);

      public Task<WorkingSetLimitsModel> GetWorkingSetLimitsAsync(CancellationToken cancellationToken = default)
            => _utility.GetWorkingSetLimitsAsync(cancellationToken);

      /// <summary>
      /// Takes record count, source count and total characters as separate ints in that order;
      /// nothing here catches them being swapped.
      /// </summary>
      public Task<WorkingSetValidationResultModel> ValidateWorkingSetSizeAsync(int recordCount, int sourceCount, int totalChars, CancellationToken cancellationToken = default)
            => _utility.ValidateWorkingSetSizeAsync(recordCount, sourceCount, totalChars, cancellationToken);

      /// <summary>
      /// The package object itself is passed on, so whether the utility changes it or returns a new
      /// one decides what the caller holds afterward.
      /// </summary>
      public Task<WorkingSetPackageModel> TrimWorkingSetToLimitsAsync(WorkingSetPackageModel package, CancellationToken cancellationToken = default)
            => _utility.TrimWorkingSetToLimitsAsync(package, cancellationToken);
}

/// <summary>
/// Result from user input validation for working set assembly requests.
/// </summary>
public sealed class AssemblyRequestValidationResult
{
    /// <summary>
    /// Defaults to false, so a result built without setting it reads as invalid.
    /// </summary>
    public bool IsValid { get; set; }
    /// <summary>
    /// Both lists start empty, so a new result can be enumerated without null checks; each setter
    /// can still replace them.
    /// </summary>
    public IReadOnlyList<string> Violations { get; set; } = new List<string>();
    public IReadOnlyList<int> InvalidSourceIds { get; set; } = new List<int>();
}
