/*
 * Decides which reference data the AI agent may use: settings, statuses and types. Subject names
 * map through StatusSubjects or TypeSubjects to short subject refs. SubjectFeatures and
 * TypeFeatures then map those refs, and type refs, to the feature each needs. Callers pass a
 * hasFeature callback that says whether the current site has that feature. Settings take a
 * separate path: an allow-list plus a data-type check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Contract
{
    /// <summary>
    /// Single source of truth for which reference-data rows the customer-facing AI agent may use. Feature-gated rows (indicators, agreements, site facilitation, deliverable targets, hoshin) are hidden when that capability is off.
    /// Settings are visible only through an allow-list, and Passwd and Secret values never are.
    /// </summary>
    public static class AiReferenceDataPolicy
    {
        // Setting keys the agent may see; any other key stays hidden even when its type is not Passwd or Secret.
        public static readonly IReadOnlyCollection<string> SettingAllowList = new[]
        {
            "ref*ach-start-date-default", "ref*ach-end-date-default", "ref*ach-status-create-default", "ref*ach-create-requires-managers-ach",
            "ref*allow-all-ind-linking", "ref*show-priority-field", "ref*show-priority-field-max-value", "ref*ach-show-owners-effort", "ref*ach-show-owners-incentive",
            "ref*enable-deliverable-label", "ref*approve-triggers", "ref*del-ach-need-reapproval", "ref*ach-alerts-enabled",
            "app*required-version", "app*required-update",
            "acc*min-password-length", "acc*enforce-password-complexity", "acc*enforce-password-reuse-policy", "acc*enforce-password-change-days", "acc*enforce-signin-expiration",
            "auth*mfa-enabled", "auth*mfa-admin-only", "auth*mfa-app-enabled", "auth*mfa-email-enabled", "auth*mfa-defer-enabled", "auth*mfa-defer-days",
            "itgs*msproj-enabled", "itgs*devops-enabled", "itgs*servicenow-enabled"
        };

        // Subject references of statuses and types, by subject name.
        public static readonly IReadOnlyDictionary<string, string> StatusSubjects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["achievement"] = "ach", ["individual"] = "ind", ["indicator"] = "inc", ["supportTicket"] = "tic", ["source"] = "sou", ["signal"] = "sig"
        };
        /// <summary>
        /// Type subjects use the same short refs as status subjects, so both feed the same
        /// SubjectFeatures lookup.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> TypeSubjects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["achievement"] = "ach", ["deliverableTarget"] = "tar", ["note"] = "not"
        };
        /// <summary>
        /// Keyed by short subject ref, not by subject name. Refs with no entry, such as ach and
        /// ind, never depend on a feature, while sou and sig both need SRSAccess.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, Enums.FeatureType> SubjectFeatures = new Dictionary<string, Enums.FeatureType>(StringComparer.OrdinalIgnoreCase)
        {
            ["inc"] = Enums.FeatureType.IndicatorsEnabled, ["tar"] = Enums.FeatureType.DeliverableTargetsEnabled, ["not"] = Enums.FeatureType.StickyNotesEnabled, ["sou"] = Enums.FeatureType.SRSAccess, ["sig"] = Enums.FeatureType.SRSAccess
        };
        /// <summary>
        /// Keyed by type ref, and consulted only after the subject has passed.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, Enums.FeatureType> TypeFeatures = new Dictionary<string, Enums.FeatureType>(StringComparer.OrdinalIgnoreCase)
        {
            ["hos"] = Enums.FeatureType.AchievementTypeHoshinOutcome, ["ndc"] = Enums.FeatureType.IndicatorsEnabled, ["npr"] = Enums.FeatureType.AgreementEnabled, ["nrv"] = Enums.FeatureType.SiteFacilitationEnabled, ["nct"] = Enums.FeatureType.AchievementAddTeamsChat
        };

        /// <summary>
        /// All three conditions must hold. An allow-listed key such as auth*mfa-enabled is still
        /// hidden if stored as Passwd, and an unlisted key of an ordinary type is hidden too. A
        /// null ref returns false before the list is searched.
        /// </summary>
        public static bool IsVisibleSetting(string internalRef, Enums.SettingDataType dataType) =>
            internalRef != null && dataType != Enums.SettingDataType.Passwd && dataType != Enums.SettingDataType.Secret && SettingAllowList.Contains(internalRef, StringComparer.OrdinalIgnoreCase);

        /// <summary>The feature a subject depends on when that feature is off; null otherwise.</summary>
        public static Enums.FeatureType? MissingSubjectFeature(string subjectRef, Func<Enums.FeatureType, bool> hasFeature) =>
            subjectRef != null && SubjectFeatures.TryGetValue(subjectRef, out var feature) && !hasFeature(feature) ? feature : null;

        /// <summary>
        /// Subject inc with indicators off is hidden whatever the type. Subject ach with type hos
        /// is hidden only when the hoshin feature is off. A null typeRef leaves only the subject
        /// check. hasFeature is called only for refs found in the maps, at most twice.
        /// </summary>
        public static bool IsVisibleType(string subjectRef, string typeRef, Func<Enums.FeatureType, bool> hasFeature) =>
            MissingSubjectFeature(subjectRef, hasFeature) == null && (typeRef == null || !TypeFeatures.TryGetValue(typeRef, out var feature) || hasFeature(feature));
    }
}
