/*
 * Serves the source type and authority level lookup lists by handing each call, with the caller's
 * cancellation token, to an injected management utility service and returning that service's task
 * as is. The class keeps no state of its own beyond that utility reference, which the constructor
 * stores once. The shared core dependencies go to the base class.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services
{
    /// <summary>
    /// Reference service used to serve SourceType and SourceAuthority lists.
    /// Requests are delegated to ISourceManagementUtilityService.
    /// </summary>
    [ServiceExport(
        typeof(ISourceReferenceService),
        typeof(ISourcesCoreUtilityService),
        DependencyScope.Scoped)]
    [ServiceFilter]
    public class SourceReferenceService : SourcesCoreService, ISourceReferenceService
    {
        /// <summary>
        /// Assigned only in the constructor; both lookup methods read it.
        /// </summary>
        private readonly ISourceManagementUtilityService _utility;

        public SourceReferenceService(
            SourcesCoreDependencies coreDependencies,
            ISourceManagementUtilityService utility) : base(coreDependencies)
        {
            _utility = utility;
        }

        /// <summary>
        /// Returns the source type records available to the current client.
        /// </summary>
        public Task<ICollection<SourceTypeModel>> GetSourceTypesAsync(CancellationToken cancellationToken = default)
        {
            // Returns the utility's task directly rather than awaiting it, so results, exceptions
            // and cancellation reach the caller through that same task.
            return _utility.GetSourceTypesAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the authority level records available to the current client.
        /// </summary>
        public Task<ICollection<SourceAuthorityModel>> GetAuthorityLevelsAsync(CancellationToken cancellationToken = default)
        {
            // Same pass-through as the source type lookup; when the caller omits the token, the
            // default (uncancellable) token is forwarded.
            return _utility.GetAuthorityLevelsAsync(cancellationToken);
        }
    }
}
