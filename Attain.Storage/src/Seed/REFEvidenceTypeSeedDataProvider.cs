/*
 * Supplies the fixed set of evidence-type reference rows used for seeding. The class is exported
 * as an ISeedDataProvider and derives from SeedDataProviderBase, naming InternalRef as each row's
 * key. It returns twenty-two REFEvidenceType entries wrapped as SeedItem values. GetEntities reads
 * no stored data, so it yields the same list on every call. Unlike the license providers beside
 * it, the class carries no AttainDbSeederPriority attribute, and nothing in it depends on other
 * seeded tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Storage.Seed
{
    /*
     * This class seeds evidence types.
     */
    [Export(typeof(ISeedDataProvider))]
    public class REFEvidenceTypeSeedDataProvider : SeedDataProviderBase<REFEvidenceType>
    {
        /// <summary>
        /// The selector hands InternalRef to the base class as the identifying value for each
        /// entry, so InternalRef, not Title or the generated Id, is what tells one evidence type
        /// from another. Every InternalRef in the list below is distinct. A new entry must keep it
        /// so, since two entries sharing a key could not be told apart through this selector.
        /// </summary>
        public REFEvidenceTypeSeedDataProvider() : base(e => e.InternalRef) { }

        /// <summary>
        /// Builds a fresh list from literals on each call. It takes no context and does not look at
        /// what is already stored, unlike the license-to-feature provider, which returns nothing
        /// once links exist. Adding an evidence type means appending one more New call with a new
        /// InternalRef.
        /// </summary>
        public override IList<SeedItem<REFEvidenceType>> GetEntities()
        {
            // Each New call takes one REFEvidenceType, and the chained calls build the returned
            // list of SeedItem entries in the order written. All twenty-two entries are Active.
            // Titles are not unique: both excessive-depth and excessive-dependency-depth carry the
            // title Excessive Dependency Depth, so lookups must go by InternalRef. By their
            // descriptions, the entries fall into three kinds. Graph-shape evidence covers depth,
            // fan-in and single-dependency entries. Ownership and activity evidence forms a second
            // kind. Commitment-coverage evidence includes unmapped-commitment, source-accepted-at
            // and semantic-similarity-score.
            return new List<SeedItem<REFEvidenceType>>()
                .New(new REFEvidenceType { InternalRef = "age-threshold", Title = "Age Threshold", Description = "Entity exceeded age threshold.", Active = true })
                .New(new REFEvidenceType { InternalRef = "missing-dependency", Title = "Missing Relation", Description = "A required relationship is missing or undefined for this achievement.", Active = true })
                .New(new REFEvidenceType { InternalRef = "stale-activity", Title = "Stale Activity", Description = "The outcome has not been updated within the expected time window relative to its age or current status.", Active = true })
                .New(new REFEvidenceType { InternalRef = "status-inconsistency", Title = "Status Inconsistency", Description = "The outcome is marked as healthy while related dependencies suggest elevated risk.", Active = true })
                .New(new REFEvidenceType { InternalRef = "missing-owner", Title = "Missing Owner", Description = "No individual is assigned ownership responsibility for this outcome.", Active = true })
                .New(new REFEvidenceType { InternalRef = "owner-churn", Title = "Owner Churn", Description = "Ownership of the outcome has changed repeatedly within a short time period, indicating unstable accountability.", Active = true })
                .New(new REFEvidenceType { InternalRef = "single-point-of-failure", Title = "Single Point of Failure", Description = "The outcome depends on a single upstream dependency, creating a high risk of cascading failure.", Active = true })
                .New(new REFEvidenceType { InternalRef = "single-direct-support", Title = "Single Direct Support", Description = "Only one direct supporting achievement exists, creating a potential single point of failure in the dependency structure.", Active = true })
                .New(new REFEvidenceType { InternalRef = "upstream-choke-point", Title = "Upstream Choke Point", Description = "The outcome supports an excessive number of upstream outcomes, creating a critical dependency bottleneck.", Active = true })
                .New(new REFEvidenceType { InternalRef = "no-parallel-paths", Title = "No Parallel Paths", Description = "Supporting paths appear independent but converge on shared dependencies, creating hidden fragility.", Active = true })
                .New(new REFEvidenceType { InternalRef = "excessive-depth", Title = "Excessive Dependency Depth", Description = "The dependency chain for this outcome exceeds an acceptable depth threshold, increasing coordination and execution risk.", Active = true })
                .New(new REFEvidenceType { InternalRef = "excessive-dependency-depth", Title = "Excessive Dependency Depth", Description = "Dependency chain depth exceeds the safe threshold.", Active = true })
                .New(new REFEvidenceType { InternalRef = "max-dependency-depth", Title = "Maximum Dependency Depth Path", Description = "The specific path representing the deepest dependency chain.", Active = true })
                .New(new REFEvidenceType { InternalRef = "high-fan-in", Title = "High Fan-In", Description = "The outcome depends on an unusually large number of upstream outcomes, increasing systemic fragility.", Active = true })
                .New(new REFEvidenceType { InternalRef = "excessive-fan-in", Title = "Excessive Fan-In", Description = "Achievement has an excessive number of direct dependents, creating an execution bottleneck.", Active = true })
                .New(new REFEvidenceType { InternalRef = "fan-in-count", Title = "Fan-In Count Details", Description = "Specific count and details of direct dependent achievements.", Active = true })
                .New(new REFEvidenceType { InternalRef = "unmapped-commitment", Title = "Unmapped Commitment", Description = "An accepted source commitment is not mapped to any existing outcome.", Active = true })
                .New(new REFEvidenceType { InternalRef = "weak-semantic-match", Title = "Weak Semantic Match", Description = "Existing outcomes do not sufficiently address the intent or scope of an accepted source commitment.", Active = true })
                .New(new REFEvidenceType { InternalRef = "source-accepted-at", Title = "Source Acceptance Timestamp", Description = "Records when the source was officially accepted, establishing the baseline for coverage expectations.", Active = true })
                .New(new REFEvidenceType { InternalRef = "source-authority-level", Title = "Source Authority Level", Description = "The authority level of the source at the time of signal detection, indicating the importance of addressing coverage gaps.", Active = true })
                .New(new REFEvidenceType { InternalRef = "commitment-excerpt", Title = "Commitment Excerpt", Description = "The specific text excerpt from the source that represents the uncovered commitment or requirement.", Active = true })
                .New(new REFEvidenceType { InternalRef = "semantic-similarity-score", Title = "Semantic Similarity Score", Description = "The highest semantic similarity score found when comparing the commitment to existing achievements, indicating coverage quality.", Active = true })
                ;
        }
    }
}
