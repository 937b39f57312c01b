using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.Help.Contract.Reading;

namespace Attain.Module.AI.Core.Help
{
    /// <summary>
    /// Process-wide cache for the merged <see cref="HelpIndex"/> keyed by product version. Fingerprint
    /// invalidation is delegated to the reader (which incorporates a content fingerprint into its own
    /// retag fingerprint), so the AI cache is only consulted when the reader rebuilds — saving the
    /// cost of re-running IDF/TF-IDF/sibling pairing on every request when nothing has changed. The
    /// second key axis is product version: a production rollout still builds its own entry rather
    /// than evicting the staging entry.
    /// </summary>
    public interface IHelpCorpusCache
    {
        /// <summary>Returns the cached index for the supplied product version when one exists with a
        /// matching feed fingerprint; otherwise builds, caches, and returns a new one.</summary>
        Task<HelpIndex> GetAsync(IHelpReader reader, string productVersion, CancellationToken cancellationToken = default);
    }
}
