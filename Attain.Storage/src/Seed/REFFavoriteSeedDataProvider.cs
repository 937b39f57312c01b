/*
 * Supplies the fixed set of REFFavorite seed rows under the ISeedDataProvider contract. The
 * constructor passes InternalRef to the base class as the key for each row. GetEntities builds one
 * chained list. In that list, New entries define rows, and Update entries change fields of a row
 * already defined above them, naming it by the same InternalRef string. The identity-insert flag
 * is true, and every New entry carries its own explicit Id. The class keeps no state of its own;
 * each call to GetEntities builds its list from the constant values written in the method.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Storage.Seed
{
    /// <summary>
    /// The export is declared as ISeedDataProvider rather than as this concrete type. A consumer
    /// that gathers exports by that interface reaches this provider only through the interface's
    /// members, such as GetEntities.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class REFFavoriteSeedDataProvider : SeedDataProviderBase<REFFavorite>
    {
        /// <summary>
        /// The selector x =&gt; x.InternalRef gives the base class the key for each entry. Every
        /// string passed to Update, such as "achMyActiveAch", is the InternalRef of a New entry
        /// earlier in the chain. Renaming an InternalRef in a New entry without changing the
        /// matching Update string leaves that Update naming a key no entry has. All 60 InternalRef
        /// values in the list are distinct, so each key names a single entry. Keys must be used
        /// exactly as written, including ones outside the usual pattern such as
        /// "achMyRepClosedThisFY" beside "achMyAllRepThisFY".
        /// </summary>
        public REFFavoriteSeedDataProvider() : base((x) => x.InternalRef) { }

        /// <summary>
        /// Returns true for this provider, and every New entry below sets Id itself. The 60 entries
        /// use each Id from 1 to 60 exactly once, so the next unused value is 61. Ids do not follow
        /// list position: the second entry, achMyAch, has Id 46, and the third,
        /// achMyActiveAchThisFY, has Id 3. An added entry has to pick an Id that no other entry
        /// uses.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        /// <summary>
        /// Builds a new list on every call, starting empty, with each New or Update returning the
        /// list so the next call can chain onto it. The list holds 55 entries in the "Achievements"
        /// category and 5 in "Individuals" (Ids 40 to 44). List position is independent of the
        /// Order property: achAllThisFY, with Order 10, appears after entries with Order 20 and
        /// above, and indAll, with Order 1, sits near the end. The Order value, not where a line is
        /// placed, carries the sequence within a category. The Update entries also rewrite titles
        /// into possessive forms, such as "My Manager Critical Achievements" becoming "My Manager's
        /// Critical Achievements".
        /// </summary>
        public override IList<SeedItem<REFFavorite>> GetEntities()
        {
            // Each Update follows its New directly. Applying the chain in order gives the final
            // flags. For achMyActiveAch, the New sets Active, Default, PreviewActive and
            // PreviewDefault all true, and the Update then sets all four false. For
            // achMyAndManagerAndDirReportsAchThisFY, the Update turns Active and PreviewActive
            // from true to false. For indMyDirRepNoActiveAch and indMyAllRepNoActiveAch, the
            // Update sets Active to true, the value the New already gives it. That assignment
            // changes only a row whose Active differs from true. After every Update, Active is
            // true for seven entries: achMyActiveAchThisFY, achAllActive, and the five Individuals
            // entries. PreviewActive is true for five of these, all except the two NoActiveAch
            // entries. Default and PreviewDefault are true only for achMyActiveAchThisFY and
            // indAll, one in each category.
            return new List<SeedItem<REFFavorite>>()
           .New(new REFFavorite { Order = 20,  Category = "Achievements", Id = 1, InternalRef = "achMyActiveAch", Title = "My Open Achievements", Active = true, Default = true, PreviewActive = true, PreviewDefault = true })
           .Update("achMyActiveAch", x => { x.Title = "My Open Achievements"; x.Active = false; x.Default = false; x.PreviewDefault = false; x.PreviewActive = false; })
           .New(new REFFavorite { Order = 21, Category = "Achievements", Id = 46, InternalRef = "achMyAch", Title = "My Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 30, Category = "Achievements", Id = 3, InternalRef = "achMyActiveAchThisFY", Title = "My Open Achievements This Fiscal Year", Active = true, Default = true, PreviewActive = true, PreviewDefault = true })
           .New(new REFFavorite { Order = 31, Category = "Achievements", Id = 47, InternalRef = "achMyAchThisFY", Title = "My Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 32, Category = "Achievements", Id = 48, InternalRef = "achMyAchLastFY", Title = "My Achievements Last Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 33, Category = "Achievements", Id = 49, InternalRef = "achMyAchNextFY", Title = "My Achievements Next Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 50, Category = "Achievements", Id = 2, InternalRef = "achMyAndManagerAndDirReportsAchThisFY", Title = "My, My Manager and My Direct Reports Achievements This Fiscal Year", Active = true, Default = false, PreviewActive = true, PreviewDefault = false })
           .Update("achMyAndManagerAndDirReportsAchThisFY", x => { x.Active = false; x.PreviewActive = false; x.Title = "My, My Manager's and My Direct Reports' Achievements This Fiscal Year"; })
           .New(new REFFavorite { Order = 40, Category = "Achievements", Id = 4, InternalRef = "achMyCritical", Title = "My Critical Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 50, Category = "Achievements", Id = 5, InternalRef = "achMyWarning", Title = "My Warning Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 51, Category = "Achievements", Id = 50, InternalRef = "achMyAndMyDirRepActiveThisFY", Title = "My and My Direct Report's Open Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 60, Category = "Achievements", Id = 6, InternalRef = "achMyActive", Title = "My Open Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 70, Category = "Achievements", Id = 7, InternalRef = "achMyClosedThisFY", Title = "My Closed Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 130, Category = "Achievements", Id = 8, InternalRef = "achMyManagersCritical", Title = "My Manager Critical Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyManagersCritical", x => { x.Title = "My Manager's Critical Achievements"; })
           .New(new REFFavorite { Order = 140, Category = "Achievements", Id = 9, InternalRef = "achMyManagersWarning", Title = "My Manager Warning Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyManagersWarning", x => { x.Title = "My Manager's Warning Achievements"; })
           .New(new REFFavorite { Order = 150, Category = "Achievements", Id = 10, InternalRef = "achMyManagersAct", Title = "My Manager Open Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyManagersAct", x => { x.Title = "My Manager's Open Achievements"; })
           .New(new REFFavorite { Order = 160, Category = "Achievements", Id = 11, InternalRef = "achMyManagersClosedThisFY", Title = "My Manager Closed Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyManagersClosedThisFY", x => { x.Title = "My Manager's Closed Achievements This Fiscal Year"; })
           .New(new REFFavorite { Order = 161, Category = "Achievements", Id = 51, InternalRef = "achMyManagersThisFY", Title = "My Manager's Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 162, Category = "Achievements", Id = 52, InternalRef = "achMyManagersLastFY", Title = "My Manager's Achievements Last Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 163, Category = "Achievements", Id = 53, InternalRef = "achMyManagersNextFY", Title = "My Manager's Achievements Next Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 230, Category = "Achievements", Id = 12, InternalRef = "achMyDirRepCritical", Title = "My Direct Reports Critical Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyDirRepCritical", x => { x.Title = "My Direct Reports' Critical Achievements"; })
           .New(new REFFavorite { Order = 240, Category = "Achievements", Id = 13, InternalRef = "achMyDirRepWarning", Title = "My Direct Reports Warning Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyDirRepWarning", x => { x.Title = "My Direct Reports' Warning Achievements"; })
           .New(new REFFavorite { Order = 250, Category = "Achievements", Id = 14, InternalRef = "achMyDirRepClosedThisFY", Title = "My Direct Reports Closed Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyDirRepClosedThisFY", x => { x.Title = "My Direct Reports' Closed Achievements This Fiscal Year"; })
           .New(new REFFavorite { Order = 251, Category = "Achievements", Id = 54, InternalRef = "achMyDirRepThisFY", Title = "My Direct Reports' Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 252, Category = "Achievements", Id = 55, InternalRef = "achMyDirRepClosed", Title = "My Direct Reports' Closed Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 253, Category = "Achievements", Id = 56, InternalRef = "achMyDirRepLastFY", Title = "My Direct Reports' Achievements Last Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 254, Category = "Achievements", Id = 57, InternalRef = "achMyDirRepNextFY", Title = "My Direct Reports' Achievements Next Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 330, Category = "Achievements", Id = 15, InternalRef = "achMyAllRepCritical", Title = "My Reports Critical Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyAllRepCritical", x => { x.Title = "My Reports' Critical Achievements"; })
           .New(new REFFavorite { Order = 340, Category = "Achievements", Id = 16, InternalRef = "achMyAllRepWarning", Title = "My Reports Warning Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyAllRepWarning", x => { x.Title = "My Reports' Warning Achievements"; })
           .New(new REFFavorite { Order = 350, Category = "Achievements", Id = 17, InternalRef = "achMyAllRepAct", Title = "My Reports Open Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyAllRepAct", x => { x.Title = "My Reports' Open Achievements"; })
           .New(new REFFavorite { Order = 360, Category = "Achievements", Id = 18, InternalRef = "achMyRepClosedThisFY", Title = "My Reports Closed Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyRepClosedThisFY", x => { x.Title = "My Reports' Closed Achievements This Fiscal Year"; })
           .New(new REFFavorite { Order = 370, Category = "Achievements", Id = 19, InternalRef = "achMyAllRepThisFY", Title = "My Reports Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyAllRepThisFY", x => { x.Title = "My Reports' Achievements This Fiscal Year"; })
           .New(new REFFavorite { Order = 371, Category = "Achievements", Id = 58, InternalRef = "achMyAllRepLastFY", Title = "My Reports' Achievements Last Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 372, Category = "Achievements", Id = 59, InternalRef = "achMyAllRepNextFY", Title = "My Reports' Achievements Next Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 220, Category = "Achievements", Id = 20, InternalRef = "achMyDirRepActive", Title = "My Direct Reports Open Achievements", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achMyDirRepActive", x => { x.Title = "My Direct Reports' Open Achievements"; })
           .New(new REFFavorite { Order = 221, Category = "Achievements", Id = 60, InternalRef = "achMyDirRepActiveThisFY", Title = "My Direct Reports' Open Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 65, Category = "Achievements", Id = 21, InternalRef = "achMyOverdue", Title = "My Achievements: Overdue", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 66, Category = "Achievements", Id = 22, InternalRef = "achMyActiveOverdue", Title = "My Achievements: Overdue Indicators", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 155, Category = "Achievements", Id = 23, InternalRef = "achMyManagersOverdue", Title = "My Manager's Achievements: Overdue", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 245, Category = "Achievements", Id = 24, InternalRef = "achPendingApprovalsThisFY", Title = "My Direct Reports' Achievements: Pending Approval", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("achPendingApprovalsThisFY", x => { x.Title = "My Direct Reports' Achievements: Pending Approval This Fiscal Year"; })
           .New(new REFFavorite { Order = 246, Category = "Achievements", Id = 25, InternalRef = "achMyDirRepOverdue", Title = "My Direct Reports' Achievements: Overdue", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 247, Category = "Achievements", Id = 26, InternalRef = "achMyDirRepOverdueInc", Title = "My Direct Reports' Achievements: Overdue Indicators", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 10, Category = "Achievements", Id = 27, InternalRef = "achAllThisFY", Title = "All Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 11, Category = "Achievements", Id = 28, InternalRef = "achAllCriticalThisFY", Title = "All Critical Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 12, Category = "Achievements", Id = 29, InternalRef = "achAllWarningThisFY", Title = "All Warning Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 13, Category = "Achievements", Id = 30, InternalRef = "achAllActiveThisFY", Title = "All Open Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 14, Category = "Achievements", Id = 31, InternalRef = "achAllClosedThisFY", Title = "All Closed Achievements This Fiscal Year", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 67, Category = "Achievements", Id = 32, InternalRef = "achMyNoDeliverable", Title = "My Achievements: No Deliverable", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 68, Category = "Achievements", Id = 33, InternalRef = "achMyNoFutureIndicators", Title = "My Achievements: No Future Indicators", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 248, Category = "Achievements", Id = 34, InternalRef = "achMyDirRepNoDeliverable", Title = "My Direct Reports' Achievements: No Deliverable", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 249, Category = "Achievements", Id = 35, InternalRef = "achMyDirRepNoFutureIndicators", Title = "My Direct Reports' Achievements: No Future Indicators", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 344, Category = "Achievements", Id = 36, InternalRef = "achMyAllRepNoDeliverable", Title = "My Reports' Achievements: No Deliverable", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 345, Category = "Achievements", Id = 37, InternalRef = "achMyAllRepNoFutureIndicators", Title = "My Reports' Achievements: No Future Indicators", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 342, Category = "Achievements", Id = 38, InternalRef = "achMyAllRepOverdue", Title = "My Reports' Achievements: Overdue", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 343, Category = "Achievements", Id = 39, InternalRef = "achMyAllRepOverdueInc", Title = "My Reports' Achievements: Overdue Indicators", Active = false, Default = false, PreviewActive = false, PreviewDefault = false })
           .New(new REFFavorite { Order = 1, Category = "Individuals", Id = 40, InternalRef = "indAll", Title = "All Individuals", Active = true, Default = true, PreviewActive = true, PreviewDefault = true })
           .New(new REFFavorite { Order = 10, Category = "Individuals", Id = 41, InternalRef = "indMyDirRep", Title = "My Direct Reports", Active = true, Default = false, PreviewActive = true, PreviewDefault = false })
           .New(new REFFavorite { Order = 20, Category = "Individuals", Id = 42, InternalRef = "indMyAllRep", Title = "My Reports", Active = true, Default = false, PreviewActive = true, PreviewDefault = false })
           .New(new REFFavorite { Order = 11, Category = "Individuals", Id = 43, InternalRef = "indMyDirRepNoActiveAch", Title = "My Direct Reports: No Open Achievements", Active = true, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("indMyDirRepNoActiveAch", x => { x.Active = true; })
           .New(new REFFavorite { Order = 21, Category = "Individuals", Id = 44, InternalRef = "indMyAllRepNoActiveAch", Title = "My Reports: No Open Achievements", Active = true, Default = false, PreviewActive = false, PreviewDefault = false })
           .Update("indMyAllRepNoActiveAch", x => { x.Active = true; })
           .New(new REFFavorite { Order = 15, Category = "Achievements", Id = 45, InternalRef = "achAllActive", Title = "All Open Achievements", Active = true, Default = false, PreviewActive = true, PreviewDefault = false })
           ;
        }
    }
}
