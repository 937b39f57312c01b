/*
 * Reports whom the current user may act for: explicit target ids, plus two flags that widen that
 * set to everyone or to accountless subordinates.
 */
namespace Attain.Contract.Models.Ai
{
    /// <summary>
    /// Subordinates the current user can act on behalf of (explicit PeLinkType "ActingFor" edges from the current user).
    /// </summary>
    public class IndProxyTargetsModel
    {
        /// <summary>
        /// Empty by default, so no ids means no explicit grants rather than a missing list;
        /// CanActForEveryone can still allow everyone.
        /// </summary>
        public IReadOnlyList<int> TargetIds { get; set; } = Array.Empty<int>();
        /// <summary>
        /// True when the current user has Organization-Management privilege in at least one active organization —
        /// acting on behalf of any active individual bypasses the "ActingFor" grant edges (e.g. HR-style roles).
        /// </summary>
        public bool CanActForEveryone { get; set; }
        /// <summary>
        /// True when the ability is enabled and the current user is a manager of a not-yet-created
        /// (accountless) subordinate — the client can then present the account-less individuals nearby.
        /// </summary>
        public bool NoAccountTargetsAllowed { get; set; }
    }
}
