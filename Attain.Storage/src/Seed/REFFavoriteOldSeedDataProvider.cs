/*
 * Supplies a fixed catalogue of built-in REFFavoriteOld entries as seed data, split into an
 * "Achievements" and an "Individuals" section. GetEntities builds the whole catalogue in one
 * expression chain. It starts from an empty list of SeedItem<REFFavoriteOld>, and each New call
 * adds one entity. Most New calls are followed by an Update call that is given an InternalRef
 * string and a lambda that changes Order, Label, Title or flags on that entry. Each step's result
 * is the receiver of the next call, and the last result is what the method returns. InternalRef is
 * handed to the base class as the key selector, and every entity is given an explicit Id, which is
 * why the identity-insert flag is overridden to true.
 */
using System.Collections.Generic;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;

namespace Attain.Storage.Seed
{
    /// <summary>
    /// The Export attribute offers this class under the ISeedDataProvider contract rather than its
    /// concrete type. The class holds no fields and GetEntities reads no outside state, so every
    /// call describes the same 79 entries.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class REFFavoriteOldSeedDataProvider : SeedDataProviderBase<REFFavoriteOld>
    {
        /// <summary>
        /// Hands the base a selector that reads InternalRef from each entity. The same strings are
        /// the first argument of every Update call in GetEntities: for example, the entity with Id
        /// 8 is created with InternalRef "achMyAch", and "achMyAch" is what the next Update names.
        /// Renaming an InternalRef therefore means changing the matching Update string in the same
        /// edit.
        /// </summary>
        public REFFavoriteOldSeedDataProvider()
            : base(e => e.InternalRef) { }

        /// <summary>
        /// Overridden to true because every entity in GetEntities sets Id explicitly. The 79
        /// entries use the Ids 1 through 79, each exactly once, and they are not in Id order (the
        /// first one added has Id 8). A new entry should take an Id not yet used, such as 80, so
        /// that no two entries share an Id.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;
        /// <summary>
        /// Each entity's initializer sets Order, Section, Id, InternalRef, Title, BuiltIn and
        /// Active, and some also set Label or display flags. When an Update follows, it names the
        /// entry added by the New just before it and usually replaces the small initial Order with
        /// a value from a larger, spaced-out series. For example, achMyAch is created with Order 10
        /// and then set to 100, and achMyActive goes from 17 to 200. The final Order is therefore
        /// the one in the Update where there is one, and the initializer's value otherwise.
        /// </summary>
        public override IList<SeedItem<REFFavoriteOld>> GetEntities()
        {
            // The chain begins on a new, empty list. achMyAch and indMe (added later) are the only
            // two entries created with Active, Default, PreviewActive and PreviewDefault all set
            // to true; every other entry sets Active to false.
            var iid = new List<SeedItem<REFFavoriteOld>>().New(new REFFavoriteOld
            {
                Order = 10,
                Section = "Achievements",
                Id = 8,
                InternalRef = "achMyAch",
                Title = "My Achievements",
                BuiltIn = true,
                Active = true,
                Default = true,
                PreviewActive = true,
                PreviewDefault = true
            });
            // Update sets Order from 10 to 100 and gives the entry a Label. The next four Updates
            // continue the series in steps of 100: achMyActive becomes 200, achMyCritical 300 and
            // achMyWarning 400. Their initial Orders (17, 15, 16) follow a different order, so
            // only the Update values describe the final sequence.
            var iie = iid.Update("achMyAch", x => { x.Order = 100; x.Label = "My Achievements"; }).New(new REFFavoriteOld
            {
                Order = 17,
                Section = "Achievements",
                Id = 43,
                InternalRef = "achMyActive",
                Title = "My Active Achievements",
                BuiltIn = true,
                Active = false
            });
            var iif = iie.Update("achMyActive", x => { x.Order = 200; x.Label = "My Open Achievements"; }).New(new REFFavoriteOld
            {
                Order = 15,
                Section = "Achievements",
                Id = 41,
                InternalRef = "achMyCritical",
                Title = "My Critical Achievements",
                BuiltIn = true,
                Active = false
            });
            var iig = iif.Update("achMyCritical", x => { x.Order = 300; x.Label = "My Critical Achievements"; }).New(new REFFavoriteOld
            {
                Order = 16,
                Section = "Achievements",
                Id = 42,
                InternalRef = "achMyWarning",
                Title = "My Warning Achievements",
                BuiltIn = true,
                Active = false
            });
            // achMyAchThisFY, achMyAchLastFY and achMyAchNextFY start at 20, 30 and 40. Their
            // Updates move them to 500, 600 and 700, and each Update also writes out "FY" in the
            // Label as "Fiscal Year" while the Title keeps the short form.
            var iih = iig.Update("achMyWarning", x => { x.Order = 400; x.Label = "My Warning Achievements"; }).New(new REFFavoriteOld
            {
                Order = 20,
                Section = "Achievements",
                Id = 14,
                InternalRef = "achMyAchThisFY",
                Title = "My Achievements this FY",
                BuiltIn = true,
                Active = false,
            });
            var iii = iih.Update("achMyAchThisFY", x => { x.Order = 500; x.Label = "My Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 30,
                Section = "Achievements",
                Id = 19,
                InternalRef = "achMyAchLastFY",
                Title = "My Achievements last FY",
                BuiltIn = true,
                Active = false
            });
            var iij = iii.Update("achMyAchLastFY", x => { x.Order = 600; x.Label = "My Achievements Last Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 40,
                Section = "Achievements",
                Id = 20,
                InternalRef = "achMyAchNextFY",
                Title = "My Achievements next FY",
                BuiltIn = true,
                Active = false
            });
            var iik = iij.Update("achMyAchNextFY", x => { x.Order = 700; x.Label = "My Achievements Next Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 750,
                Section = "Achievements",
                Id = 40,
                InternalRef = "achMyOverdue",
                Title = "My Overdue Achievements",
                BuiltIn = true,
                Active = false
            });
            // achMyOverdue moves from 750 to 800. The next entry, achMyActiveOverdue, keeps its
            // initial Order of 760, because its Update sets only a Label. That puts it between the
            // 700 given to achMyAchNextFY and the 800 given here.
            var iil = iik.Update("achMyOverdue", x => { x.Order = 800; x.Label = "My Achievements: Overdue"; }).New(new REFFavoriteOld
            {
                Order = 760,
                Section = "Achievements",
                Id = 51,
                InternalRef = "achMyActiveOverdue",
                Title = "My Achievements: Overdue Indicators",
                BuiltIn = true,
                Active = false
            });
            // achMyClosedThisFY sets its Label in the initializer, and no Update follows it (the
            // next call on iim is New). Its Order therefore stays at 780, between
            // achMyActiveOverdue's 760 and achMyOverdue's 800.
            var iim = iil.Update("achMyActiveOverdue", x => { x.Label = "My Achievements: Overdue Indicators"; }).New(new REFFavoriteOld
            {
                Order = 780,
                Section = "Achievements",
                Id = 55,
                InternalRef = "achMyClosedThisFY",
                Title = "My Closed Achievements this FY",
                Label = "My Closed Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false
            });
            var iin = iim.New(new REFFavoriteOld
            {
                Order = 50,
                Section = "Achievements",
                Id = 9,
                InternalRef = "achMyManagers",
                Title = "My Manager's Achievements",
                BuiltIn = true,
                Active = false
            });
            // achMyManagers moves from 50 to 900. The manager entries that follow keep their
            // initial values of 950, 970 and 975, which sit after 900 and before the 1000 assigned
            // to achMyManagersThisFY further on.
            var iio = iin.Update("achMyManagers", x => { x.Order = 900; x.Label = "My Manager's Achievements"; }).New(new REFFavoriteOld
            {
                Order = 950,
                Section = "Achievements",
                Id = 49,
                InternalRef = "achMyManagersAct",
                Title = "My Manager's Active Achievements",
                Label = "My Manager's Open Achievements",
                BuiltIn = true,
                Active = false
            });
            // This Update assigns Title and Label the same strings the initializer of
            // achMyManagersAct already set, so that entry's fields, including its Order of 950,
            // end up as first created.
            var iip = iio.Update("achMyManagersAct", x => { x.Title = "My Manager's Active Achievements"; x.Label = "My Manager's Open Achievements"; }).New(new REFFavoriteOld
            {
                Order = 970,
                Section = "Achievements",
                Id = 58,
                InternalRef = "achMyManagersCritical",
                Title = "My Manager's Critical Achievements",
                BuiltIn = true,
                Active = false
            });
            // achMyManagersCritical and achMyManagersWarning (Ids 58 and 59) have no following
            // Update and no Label in their initializers, so this method leaves their Label
            // unassigned and their Order at 970 and 975.
            var iiq = iip.New(new REFFavoriteOld
            {
                Order = 975,
                Section = "Achievements",
                Id = 59,
                InternalRef = "achMyManagersWarning",
                Title = "My Manager's Warning Achievements",
                BuiltIn = true,
                Active = false
            });
            var iir = iiq.New(new REFFavoriteOld
            {
                Order = 60,
                Section = "Achievements",
                Id = 11,
                InternalRef = "achMyManagersThisFY",
                Title = "My Manager's Achievements this FY",
                BuiltIn = true,
                Active = false
            });
            // achMyManagersThisFY, LastFY and NextFY start at 60, 70 and 80. Their Updates set
            // them to 1000, 1100 and 1200, the same pattern of 100-step Orders with a spelled-out
            // Label used for the achMyAch period entries.
            var iis = iir.Update("achMyManagersThisFY", x => { x.Order = 1000; x.Label = "My Manager's Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 70,
                Section = "Achievements",
                Id = 12,
                InternalRef = "achMyManagersLastFY",
                Title = "My Manager's Achievements last FY",
                BuiltIn = true,
                Active = false
            });
            var iit = iis.Update("achMyManagersLastFY", x => { x.Order = 1100; x.Label = "My Manager's Achievements Last Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 80,
                Section = "Achievements",
                Id = 13,
                InternalRef = "achMyManagersNextFY",
                Title = "My Manager's Achievements next FY",
                BuiltIn = true,
                Active = false
            });
            var iiu = iit.Update("achMyManagersNextFY", x => { x.Order = 1200; x.Label = "My Manager's Achievements Next Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 1250,
                Section = "Achievements",
                Id = 57,
                InternalRef = "achMyManagersOverdue",
                Title = "My Manager's Achievements: Overdue",
                BuiltIn = true,
                Active = false
            });
            // achMyManagersOverdue is not followed by an Update, so it keeps Order 1250 with no
            // Label set here. achMyManagersClosedThisFY, added here, carries its Label in the
            // initializer and keeps Order 1280. Both land between 1200 and the 1300 given to
            // achMyDirRep next.
            var iiv = iiu.New(new REFFavoriteOld
            {
                Order = 1280,
                Section = "Achievements",
                Id = 56,
                InternalRef = "achMyManagersClosedThisFY",
                Title = "My Manager's Closed Achievements this FY",
                Label = "My Manager's Closed Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false
            });
            var iiw = iiv.New(new REFFavoriteOld
            {
                Order = 90,
                Section = "Achievements",
                Id = 10,
                InternalRef = "achMyDirRep",
                Title = "My Direct Report's Achievements",
                BuiltIn = true,
                Active = false
            });
            // achMyDirRep moves from 90 to 1300. achMyDirRepActive keeps its initial 1325. The
            // entry achMyDirRepActiveThisFY, added much later in the chain, is given 1326, which
            // places it directly after this one by Order even though its position in the chain is
            // different.
            var iix = iiw.Update("achMyDirRep", x => { x.Order = 1300; x.Label = "My Direct Report's Achievements"; }).New(new REFFavoriteOld
            {
                Order = 1325,
                Section = "Achievements",
                Id = 52,
                InternalRef = "achMyDirRepActive",
                Title = "My Direct Report's Active Achievements",
                Label = "My Direct Report's Open Achievements",
                BuiltIn = true,
                Active = false
            });
            var iiy = iix.Update("achMyDirRepActive", x => { x.Title = "My Direct Report's Active Achievements"; x.Label = "My Direct Report's Open Achievements"; }).New(new REFFavoriteOld
            {
                Order = 95,
                Section = "Achievements",
                Id = 39,
                InternalRef = "achPendingApprovals",
                Title = "My Direct Report's Pending Approvals",
                BuiltIn = true,
                Active = false
            });
            // achPendingApprovals is moved from 95 to 1400. achPendingApprovalsThisFY, added
            // further on, is also created with Order 95, but its Update sets it to 1800. After
            // both Updates the two entries no longer share an Order.
            var iiz = iiy.Update("achPendingApprovals", x => { x.Order = 1400; x.Label = "My Direct Report's Achievements: Pending Approval"; }).New(new REFFavoriteOld
            {
                Order = 96,
                Section = "Achievements",
                Id = 44,
                InternalRef = "achMyDirRepCritical",
                Title = "My Direct Report's Critical Achievements",
                BuiltIn = true,
                Active = false
            });
            var iija = iiz.Update("achMyDirRepCritical", x => { x.Order = 1500; x.Label = "My Direct Report's Critical Achievements"; }).New(new REFFavoriteOld
            {
                Order = 97,
                Section = "Achievements",
                Id = 45,
                InternalRef = "achMyDirRepWarning",
                Title = "My Direct Report's Warning Achievements",
                BuiltIn = true,
                Active = false
            });
            // The direct-report entries continue the 100-step series: Critical 1500, Warning 1600,
            // ThisFY 1700, PendingApprovalsThisFY 1800, LastFY 1900 and NextFY 2000. Each value
            // comes from the Update, not from the 96 to 120 values in the initializers.
            var iijb = iija.Update("achMyDirRepWarning", x => { x.Order = 1600; x.Label = "My Direct Report's Warning Achievements"; }).New(new REFFavoriteOld
            {
                Order = 100,
                Section = "Achievements",
                Id = 16,
                InternalRef = "achMyDirRepThisFY",
                Title = "My Direct Report's Achievements this FY",
                BuiltIn = true,
                Active = false
            });
            var iijc = iijb.Update("achMyDirRepThisFY", x => { x.Order = 1700; x.Label = "My Direct Report's Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 95,
                Section = "Achievements",
                Id = 46,
                InternalRef = "achPendingApprovalsThisFY",
                Title = "My Direct Report's Pending Approvals This FY",
                BuiltIn = true,
                Active = false
            });
            var iijd = iijc.Update("achPendingApprovalsThisFY", x => { x.Order = 1800; x.Label = "My Direct Report's Achievements This Fiscal Year: Pending Approval"; }).New(new REFFavoriteOld
            {
                Order = 110,
                Section = "Achievements",
                Id = 17,
                InternalRef = "achMyDirRepLastFY",
                Title = "My Direct Report's Achievements last FY",
                BuiltIn = true,
                Active = false
            });
            var iije = iijd.Update("achMyDirRepLastFY", x => { x.Order = 1900; x.Label = "My Direct Report's Achievements Last Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 120,
                Section = "Achievements",
                Id = 18,
                InternalRef = "achMyDirRepNextFY",
                Title = "My Direct Report's Achievements next FY",
                BuiltIn = true,
                Active = false
            });
            // achMyDirRepOverdue (2020) and achMyDirRepOverdueInc (2030) are added without an
            // Update and with no Label, so both keep their initial Orders, between 2000 and 2050.
            var iijf = iije.Update("achMyDirRepNextFY", x => { x.Order = 2000; x.Label = "My Direct Report's Achievements Next Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 2020,
                Section = "Achievements",
                Id = 60,
                InternalRef = "achMyDirRepOverdue",
                Title = "My Direct Report's Achievements: Overdue",
                BuiltIn = true,
                Active = false
            });
            var iijg = iijf.New(new REFFavoriteOld
            {
                Order = 2030,
                Section = "Achievements",
                Id = 61,
                InternalRef = "achMyDirRepOverdueInc",
                Title = "My Direct Report's Achievements: Overdue Indicators",
                BuiltIn = true,
                Active = false
            });
            var iijh = iijg.New(new REFFavoriteOld
            {
                Order = 2050,
                Section = "Achievements",
                Id = 53,
                InternalRef = "achMyDirRepClosed",
                Title = "My Direct Report's Closed Achievements",
                BuiltIn = true,
                Active = false
            });
            // This Update sets Order to 2050, the value the initializer of achMyDirRepClosed
            // already gave. The following Update does the same for achMyDirRepClosedThisFY with
            // 2055. Neither Update sets a Label, so both entries keep only their Titles.
            var iiji = iijh.Update("achMyDirRepClosed", x => { x.Order = 2050; }).New(new REFFavoriteOld
            {
                Order = 2055,
                Section = "Achievements",
                Id = 54,
                InternalRef = "achMyDirRepClosedThisFY",
                Title = "My Direct Report's Closed Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false
            });
            var iijj = iiji.Update("achMyDirRepClosedThisFY", x => { x.Order = 2055; }).New(new REFFavoriteOld
            {
                Order = 130,
                Section = "Achievements",
                Id = 32,
                InternalRef = "achMyAllRep",
                Title = "All My Report's Achievements",
                BuiltIn = true,
                Active = false
            });
            // achMyAllRep moves from 130 to 2100. The next entry, achMyAllRepAct, is created with
            // the lower Order 85, but its Update sets it to 2200. The same happens to Critical
            // (166, then 2300) and Warning (165, then 2400), so the initial values give no hint of
            // the final order.
            var iijk = iijj.Update("achMyAllRep", x => { x.Order = 2100; x.Label = "My Report's Achievements"; }).New(new REFFavoriteOld
            {
                Order = 85,
                Section = "Achievements",
                Id = 38,
                InternalRef = "achMyAllRepAct",
                Title = "All My Report's Active Achievements",
                BuiltIn = true,
                Active = false
            });
            var iijl = iijk.Update("achMyAllRepAct", x => { x.Order = 2200; x.Label = "My Report's Open Achievements"; }).New(new REFFavoriteOld
            {
                Order = 166,
                Section = "Achievements",
                Id = 48,
                InternalRef = "achMyAllRepCritical",
                Title = "All My Report's Critical Achievements",
                BuiltIn = true,
                Active = false
            });
            var iijm = iijl.Update("achMyAllRepCritical", x => { x.Order = 2300; x.Label = "My Report's Critical Achievements"; }).New(new REFFavoriteOld
            {
                Order = 165,
                Section = "Achievements",
                Id = 47,
                InternalRef = "achMyAllRepWarning",
                Title = "All My Report's Warning Achievements",
                BuiltIn = true,
                Active = false
            });
            var iijn = iijm.Update("achMyAllRepWarning", x => { x.Order = 2400; x.Label = "My Report's Warning Achievements"; }).New(new REFFavoriteOld
            {
                Order = 140,
                Section = "Achievements",
                Id = 33,
                InternalRef = "achMyAllRepThisFY",
                Title = "All My Report's Achievements this FY",
                BuiltIn = true,
                Active = false
            });
            var iijo = iijn.Update("achMyAllRepThisFY", x => { x.Order = 2500; x.Label = "My Report's Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 150,
                Section = "Achievements",
                Id = 34,
                InternalRef = "achMyAllRepLastFY",
                Title = "All My Report's Achievements last FY",
                BuiltIn = true,
                Active = false
            });
            // The all-report period entries end at 2500, 2600 and 2700. achMyRepClosedThisFY,
            // added here with its Label already set, keeps 2750 because no Update follows it.
            var iijp = iijo.Update("achMyAllRepLastFY", x => { x.Order = 2600; x.Label = "My Report's Achievements Last Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 160,
                Section = "Achievements",
                Id = 35,
                InternalRef = "achMyAllRepNextFY",
                Title = "All My Report's Achievements next FY",
                BuiltIn = true,
                Active = false
            });
            var iijq = iijp.Update("achMyAllRepNextFY", x => { x.Order = 2700; x.Label = "My Report's Achievements Next Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 2750,
                Section = "Achievements",
                Id = 62,
                InternalRef = "achMyRepClosedThisFY",
                Title = "All My Report's Closed Achievements this FY",
                Label = "My Report's Closed Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false
            });
            // achAll carries the LinkActive/LinkDefault pair and is the only entry with
            // MatrixL2Active/MatrixL2Default. Its Update only changes Order (170 to 2800) and
            // Label, so those flags stay set.
            var iijr = iijq.New(new REFFavoriteOld
            {
                Order = 170,
                Section = "Achievements",
                Id = 2,
                InternalRef = "achAll",
                Title = "All Achievements",
                BuiltIn = true,
                Active = false,
                LinkActive = true,
                LinkDefault = true,
                MatrixL2Active = true,
                MatrixL2Default = true,
            });
            var iijs = iijr.Update("achAll", x => { x.Order = 2800; x.Label = "All Achievements"; }).New(new REFFavoriteOld
            {
                Order = 180,
                Section = "Achievements",
                Id = 27,
                InternalRef = "achAllThisFY",
                Title = "All Achievements this FY",
                BuiltIn = true,
                Active = false,
            });
            var iijt = iijs.Update("achAllThisFY", x => { x.Order = 2900; x.Label = "All Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 270,
                Section = "Achievements",
                Id = 21,
                InternalRef = "achAllHoshinThisFY",
                Title = "Hoshin Achievements this FY",
                BuiltIn = true,
                Active = false,
            });
            // achAllHoshinThisFY was created with Order 270, which is above its neighbours' 180
            // and 190. This Update sets it to 3000, between achAllThisFY's 2900 and achAllLastFY's
            // 3100.
            var iiju = iijt.Update("achAllHoshinThisFY", x => { x.Order = 3000; x.Label = "All Achievements This Fiscal Year: Hoshin Outcome"; }).New(new REFFavoriteOld
            {
                Order = 190,
                Section = "Achievements",
                Id = 28,
                InternalRef = "achAllLastFY",
                Title = "All Achievements last FY",
                BuiltIn = true,
                Active = false
            });
            var iijv = iiju.Update("achAllLastFY", x => { x.Order = 3100; x.Label = "All Achievements Last Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 200,
                Section = "Achievements",
                Id = 29,
                InternalRef = "achAllNextFY",
                Title = "All Achievements next FY",
                BuiltIn = true,
                Active = false
            });
            var iijw = iijv.Update("achAllNextFY", x => { x.Order = 3200; x.Label = "All Achievements Next Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 210,
                Section = "Achievements",
                Id = 1,
                InternalRef = "achAllAct",
                Title = "All Active Achievements",
                BuiltIn = true,
                Active = false,
            });
            // achAllAct's Update sets Order 3300 and Label "All Open Achievements". The entry
            // added next, achAllActThisFY, is the only one that sets the Nested, Matrix and Rgraph
            // Active/Default flags. Its initial Order of 220 is also used by
            // achMyAndMyDirRepActiveThisFY further down.
            var iijx = iijw.Update("achAllAct", x => { x.Order = 3300; x.Label = "All Open Achievements"; }).New(new REFFavoriteOld
            {
                Order = 220,
                Section = "Achievements",
                Id = 3,
                InternalRef = "achAllActThisFY",
                Title = "All Active Achievements this FY",
                BuiltIn = true,
                Active = false,
                NestedActive = true,
                NestedDefault = true,
                MatrixActive = true,
                MatrixDefault = true,
                RgraphActive = true,
                RgraphDefault = true,
            });
            // achAllActThisFY moves from 220 to 3400. achMyAndMyDirRepActiveThisFY has no Update
            // and keeps 220, so of the two entries created with 220, only that one still has it.
            var iijy = iijx.Update("achAllActThisFY", x => { x.Order = 3400; x.Label = "All Open Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 230,
                Section = "Achievements",
                Id = 30,
                InternalRef = "achAllActLastFY",
                Title = "All Active Achievements last FY",
                BuiltIn = true,
                Active = false
            });
            var iijz = iijy.Update("achAllActLastFY", x => { x.Order = 3500; x.Label = "All Open Achievements Last Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 240,
                Section = "Achievements",
                Id = 31,
                InternalRef = "achAllActNextFY",
                Title = "All Active Achievements next FY",
                BuiltIn = true,
                Active = false
            });
            var iika = iijz.Update("achAllActNextFY", x => { x.Order = 3600; x.Label = "All Open Achievements Next Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 260,
                Section = "Achievements",
                Id = 4,
                InternalRef = "achAllCrit",
                Title = "All Critical Achievements",
                BuiltIn = true,
                Active = false,
            });
            // achAllCrit moves from 260 to 3700. achAllWarnAndCrit, added here, is the only entry
            // that sets MatrixL3Active/Default and MatrixLXActive/Default. Its Update at the next
            // step sets Order 3800 and a Label that puts "Critical" before "Warning".
            var iikb = iika.Update("achAllCrit", x => { x.Order = 3700; x.Label = "All Critical Achievements"; }).New(new REFFavoriteOld
            {
                Order = 250,
                Section = "Achievements",
                Id = 15,
                InternalRef = "achAllWarnAndCrit",
                Title = "All Warning and Critical Achievements",
                BuiltIn = true,
                Active = false,
                MatrixL3Active = true,
                MatrixL3Default = true,
                MatrixLXActive = true,
                MatrixLXDefault = true,
            });
            // achAllLevel1, added here, is the only entry with MatrixL1Active/MatrixL1Default. The
            // level entries then receive 3900, 4000 and 4100, and achAllNotLinkedUp receives 4200.
            var iikc = iikb.Update("achAllWarnAndCrit", x => { x.Order = 3800; x.Label = "All Critical & Warning Achievements"; }).New(new REFFavoriteOld
            {
                Order = 280,
                Section = "Achievements",
                Id = 22,
                InternalRef = "achAllLevel1",
                Title = "Achievements Level 1",
                BuiltIn = true,
                Active = false,
                MatrixL1Active = true,
                MatrixL1Default = true,
            });
            var iikd = iikc.Update("achAllLevel1", x => { x.Order = 3900; x.Label = "All Achievements: Level 1"; }).New(new REFFavoriteOld
            {
                Order = 290,
                Section = "Achievements",
                Id = 23,
                InternalRef = "achAllLevel2",
                Title = "Achievements Level 2",
                BuiltIn = true,
                Active = false,
            });
            var iike = iikd.Update("achAllLevel2", x => { x.Order = 4000; x.Label = "All Achievements: Level 2"; }).New(new REFFavoriteOld
            {
                Order = 300,
                Section = "Achievements",
                Id = 24,
                InternalRef = "achAllLevel3",
                Title = "Achievements Level 3",
                BuiltIn = true,
                Active = false,
            });
            var iikf = iike.Update("achAllLevel3", x => { x.Order = 4100; x.Label = "All Achievements: Level 3"; }).New(new REFFavoriteOld
            {
                Order = 400,
                Section = "Achievements",
                Id = 37,
                InternalRef = "achAllNotLinkedUp",
                Title = "All Achievements Not Linked Up",
                BuiltIn = true,
                Active = false,
            });
            // indMe opens the "Individuals" section. Like achMyAch, it is created Active, Default,
            // PreviewActive and PreviewDefault. Its Update moves Order from 500 to 4500, after
            // every Achievements entry whose Order stays below 4500.
            var iikg = iikf.Update("achAllNotLinkedUp", x => { x.Order = 4200; x.Label = "All Achievements: Not Linked Up"; }).New(new REFFavoriteOld
            {
                Order = 500,
                Section = "Individuals",
                Id = 5,
                InternalRef = "indMe",
                Title = "Me",
                BuiltIn = true,
                Active = true,
                Default = true,
                PreviewActive = true,
                PreviewDefault = true
            });
            var iikh = iikg.Update("indMe", x => { x.Order = 4500; x.Label = "Me"; }).New(new REFFavoriteOld
            {
                Order = 510,
                Section = "Individuals",
                Id = 7,
                InternalRef = "indMyDirRep",
                Title = "My Direct Reports",
                BuiltIn = true,
                Active = false,
            });
            var iiki = iikh.Update("indMyDirRep", x => { x.Order = 4600; x.Label = "My Direct Reports"; }).New(new REFFavoriteOld
            {
                Order = 520,
                Section = "Individuals",
                Id = 36,
                InternalRef = "indMyAllRep",
                Title = "All My Reports",
                BuiltIn = true,
                Active = false,
            });
            // indAll is created with LinkActive and LinkDefault set to true. The Update at the
            // next step sets both back to false along with Order 4800. Among the Individuals
            // entries, that leaves the Link flags only on indAllAct, which is added later with
            // both set.
            var iikj = iiki.Update("indMyAllRep", x => { x.Order = 4700; x.Label = "My Reports"; }).New(new REFFavoriteOld
            {
                Order = 530,
                Section = "Individuals",
                Id = 6,
                InternalRef = "indAll",
                Title = "All Individuals",
                BuiltIn = true,
                Active = false,
                LinkActive = true,
                LinkDefault = true,
            });
            // achAllDegree1 is an "Achievements" entry added after the Individuals entries in the
            // chain. Section is set per entity, so its place in the chain does not move it between
            // sections. Its Update sets Order 4300, between achAllNotLinkedUp's 4200 and indMe's
            // 4500.
            var iikk = iikj.Update("indAll", x => { x.Order = 4800; x.Label = "All Individuals"; x.LinkActive = false; x.LinkDefault = false; }).New(new REFFavoriteOld
            {
                Order = 310,
                Section = "Achievements",
                Id = 25,
                InternalRef = "achAllDegree1",
                Title = "1 Degree of Separation",
                BuiltIn = true,
                Active = false,
            });
            var iikl = iikk.Update("achAllDegree1", x => { x.Order = 4300; x.Label = "1 Degree Achievements"; }).New(new REFFavoriteOld
            {
                Order = 4310,
                Section = "Achievements",
                Id = 63,
                InternalRef = "achOpenDegree1",
                Title = "1 Degree Open Achievements",
                BuiltIn = true,
                Active = false
            });
            // The degree-1 entries from here on are added without an Update, so their initial
            // Orders of 4310, 4320, 4325, 4325 and 4350 are final. achWarnDegree1 and
            // achOverdueDegree1 both have 4325, so Order alone does not decide which of the two
            // comes first.
            var iikm = iikl.New(new REFFavoriteOld
            {
                Order = 4320,
                Section = "Achievements",
                Id = 64,
                InternalRef = "achCritDegree1",
                Title = "1 Degree Critical Achievements",
                BuiltIn = true,
                Active = false
            });
            var iikn = iikm.New(new REFFavoriteOld
            {
                Order = 4325,
                Section = "Achievements",
                Id = 65,
                InternalRef = "achWarnDegree1",
                Title = "1 Degree Warning Achievements",
                BuiltIn = true,
                Active = false
            });
            var iiko = iikn.New(new REFFavoriteOld
            {
                Order = 4325,
                Section = "Achievements",
                Id = 66,
                InternalRef = "achOverdueDegree1",
                Title = "1 Degree Achievements: Overdue",
                BuiltIn = true,
                Active = false
            });
            var iikp = iiko.New(new REFFavoriteOld
            {
                Order = 4350,
                Section = "Achievements",
                Id = 50,
                InternalRef = "achCloDegree1ThisFY",
                Title = "Closed 1 Degree of Separation this FY",
                BuiltIn = true,
                Active = false,
            });
            // This Update changes only the Title of achCloDegree1ThisFY. Its Order stays at 4350
            // and no Label is assigned. The degree-2 counterpart, achCloDegree2ThisFY, is created
            // with its final Title and no Update.
            var iikq = iikp.Update("achCloDegree1ThisFY", x => { x.Title = "1 Degree Closed Achievements This Fiscal Year"; }).New(new REFFavoriteOld
            {
                Order = 320,
                Section = "Achievements",
                Id = 26,
                InternalRef = "achAllDegree2",
                Title = "2 Degree of Separation",
                BuiltIn = true,
                Active = false,
            });
            // achAllDegree2 moves from 320 to 4400. The degree-2 entries that follow repeat the
            // degree-1 pattern with 4410, 4420, 4425, 4425 and 4450, so achWarnDegree2 and
            // achOverdueDegree2 also share an Order.
            var iikr = iikq.Update("achAllDegree2", x => { x.Order = 4400; x.Label = "2 Degrees Achievements"; }).New(new REFFavoriteOld
            {
                Order = 4410,
                Section = "Achievements",
                Id = 67,
                InternalRef = "achOpenDegree2",
                Title = "2 Degrees Open Achievements",
                BuiltIn = true,
                Active = false
            });
            var iiks = iikr.New(new REFFavoriteOld
            {
                Order = 4420,
                Section = "Achievements",
                Id = 68,
                InternalRef = "achCritDegree2",
                Title = "2 Degrees Critical Achievements",
                BuiltIn = true,
                Active = false
            });
            var iikt = iiks.New(new REFFavoriteOld
            {
                Order = 4425,
                Section = "Achievements",
                Id = 69,
                InternalRef = "achWarnDegree2",
                Title = "2 Degrees Warning Achievements",
                BuiltIn = true,
                Active = false
            });
            var iiku = iikt.New(new REFFavoriteOld
            {
                Order = 4425,
                Section = "Achievements",
                Id = 70,
                InternalRef = "achOverdueDegree2",
                Title = "2 Degrees Achievements: Overdue",
                BuiltIn = true,
                Active = false
            });
            var iikv = iiku.New(new REFFavoriteOld
            {
                Order = 4450,
                Section = "Achievements",
                Id = 71,
                InternalRef = "achCloDegree2ThisFY",
                Title = "2 Degrees Closed Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false,
            });
            // The Individuals entries added here keep their initial Orders: indMyActDirRep 4550
            // (between indMe 4500 and indMyDirRep 4600), indMyActRep 4560, and indAllAct 4570.
            // indAllAct is created with LinkActive and LinkDefault set to true.
            var iikw = iikv.New(new REFFavoriteOld
            {
                Order = 4550,
                Section = "Individuals",
                Id = 72,
                InternalRef = "indMyActDirRep",
                Title = "My Active Direct Reports",
                BuiltIn = true,
                Active = false,
            });
            var iikx = iikw.New(new REFFavoriteOld
            {
                Order = 4560,
                Section = "Individuals",
                Id = 73,
                InternalRef = "indMyActRep",
                Title = "My Active Reports",
                BuiltIn = true,
                Active = false,
            });
            var iiky = iikx.New(new REFFavoriteOld
            {
                Order = 4570,
                Section = "Individuals",
                Id = 74,
                InternalRef = "indAllAct",
                Title = "All Active Individuals",
                BuiltIn = true,
                Active = false,
                LinkActive = true,
                LinkDefault = true,
            });
            // The next three Achievements entries have their Labels in the initializer and no
            // Update. achMyActiveThisFY keeps 205 and achMyAndMyDirRepActiveThisFY keeps 220,
            // which are well below the 100 to 4450 range the Updates give the rest of that
            // section. achMyDirRepActiveThisFY keeps 1326.
            var iikz = iiky.New(new REFFavoriteOld
            {
                Order = 205,
                Section = "Achievements",
                Id = 75,
                InternalRef = "achMyActiveThisFY",
                Title = "My Active Achievements this FY",
                Label = "My Open Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false,
            });
            var iika1 = iikz.New(new REFFavoriteOld
            {
                Order = 220,
                Section = "Achievements",
                Id = 76,
                InternalRef = "achMyAndMyDirRepActiveThisFY",
                Title = "My and My Direct Report's Active Achievements this FY",
                Label = "My and My Direct Report's Open Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false,
            });
            var iika2 = iika1.New(new REFFavoriteOld
            {
                Order = 1326,
                Section = "Achievements",
                Id = 77,
                InternalRef = "achMyDirRepActiveThisFY",
                Title = "My Direct Report's Active Achievements this FY",
                Label = "My Direct Report's Open Achievements This Fiscal Year",
                BuiltIn = true,
                Active = false,
            });
            // indMyDirRepNoActiveAch is created with Order 4650, between indMyDirRep's 4600 and
            // indMyAllRep's 4700. Its Update adds only a Label, so 4650 is final.
            var iika3 = iika2.New(new REFFavoriteOld
            {
                Order = 4650,
                Section = "Individuals",
                Id = 78,
                InternalRef = "indMyDirRepNoActiveAch",
                Title = "My Direct Reports: No Open Achievements",
                BuiltIn = true,
                Active = false
            });
            var iika4 = iika3.Update("indMyDirRepNoActiveAch", x => { x.Label = "My Direct Reports: No Open Achievements"; }).New(new REFFavoriteOld
            {
                Order = 4750,
                Section = "Individuals",
                Id = 79,
                InternalRef = "indMyAllRepNoActiveAch",
                Title = "All My Reports: No Open Achievements",
                BuiltIn = true,
                Active = false
            });
            // The result of the last Update is returned as the method's result, so Update's return
            // value must be assignable to IList<SeedItem<REFFavoriteOld>>. This Update gives
            // indMyAllRepNoActiveAch a Label and leaves its Order at 4750, between indMyAllRep's
            // 4700 and indAll's 4800.
            return iika4.Update("indMyAllRepNoActiveAch", x => { x.Label = "My Reports: No Open Achievements"; });
        }
    }
}
