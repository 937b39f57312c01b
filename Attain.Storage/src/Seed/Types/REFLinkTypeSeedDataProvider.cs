/*
 * Seeds fourteen REFLinkType rows, each a kind of link between two subjects, with explicit Id and
 * InternalRef values 1 to 14. GetEntities builds the list by chaining New, Update and
 * UpdateDefaults calls on a List of SeedItem. Subject ids come from a RoleConfigurator that is
 * created only when RC is first read. Entries 1 to 5 link Achievement to Achievement, 13 links
 * Individual to Individual, and the rest link Achievement to Individual. Ids 8 and 9 are the
 * values REFType entries use in AutoLinkTypeId, and ids 1, 8 and 13 are the link types that
 * REFTypeToLinkType pairs with types.
 */
using System;
using System.Collections.Generic;

using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed.Types
{
    /// <summary>
    /// Exported under the ISeedDataProvider contract, as the other two providers here are; unlike
    /// REFTypeSeedDataProvider it has no AttainDbSeederPriority attribute.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class REFLinkTypeSeedDataProvider : SeedDataProviderBase<REFLinkType>
    {
        /// <summary>
        /// The base constructor gets e =&gt; e.InternalRef as the key selector for entities.
        /// Entries 1 and 5 share the Title "Default Relationship" but stay distinct by InternalRef
        /// 1 and 5. Taking a Lazy&lt;RoleConfigurator&gt; instead of the configurator itself puts
        /// off building it until RC is first read.
        /// </summary>
        public REFLinkTypeSeedDataProvider(Lazy<RoleConfigurator> lazyRoleConfigurator)
            : base(e => e.InternalRef)
        {
            _lazyRoleConfigurator = lazyRoleConfigurator;
        }

        /// <summary>
        /// Returns true, to match the explicit Id every entry here sets (1 to 14);
        /// REFTypeSeedDataProvider sets no Id and does not override this.
        /// </summary>
        protected override bool RequiresIdentityInsert { get => true; }

        /// <summary>
        /// Holds the deferred configurator; it is assigned only in the constructor and read only
        /// through RC.
        /// </summary>
        private Lazy<RoleConfigurator> _lazyRoleConfigurator;
        /// <summary>
        /// Reading Value creates the RoleConfigurator on first access and returns that same
        /// instance afterwards, so every GetSubject call in GetEntities uses one configurator; each
        /// GetSubject lookup itself still runs per call.
        /// </summary>
        private RoleConfigurator RC { get => _lazyRoleConfigurator.Value; }

        /// <summary>
        /// Each call builds a new list and runs every initializer again, so RC.GetSubject runs
        /// twice per entry, 28 times for 14 entries. If a lookup for "Achievement" or "Individual"
        /// throws, the exception leaves GetEntities and no list is returned.
        /// </summary>
        public override IList<SeedItem<REFLinkType>> GetEntities()
        {
            // Title1/LinkedTitle1 and Title2/LinkedTitle2 label the two sides of a link
            // separately. Entry 13 uses "Report to"/"Direct Report" for one side and
            // "Manage"/"Manager" for the other, while entries 2 to 4 and 10 to 12 repeat one label
            // in all four. Each Update call sets Title to exactly the value its New entry gave,
            // and only entries 6 and 7 are seeded with Active false.
            return new List<SeedItem<REFLinkType>>()
                .New(new REFLinkType
                {
                    Id = 1,
                    InternalRef = 1,
                    Title = "Default Relationship",
                    Title1 = "Contributes To",
                    LinkedTitle1 = "Contributes To",
                    Title2 = "Supported By",
                    LinkedTitle2 = "Supported By",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Achievement").Id,
                    Default = true,
                })
                .UpdateDefaults("1", x =>
                {
                    // The New entity above already has Default = true, and this UpdateDefaults
                    // action for "1" sets that value again, as the actions for "8" and "13" do, so
                    // any entity it is applied to ends up marked as a default.
                    x.Default = true;
                })
                .Update("1", x => x.Title = "Default Relationship")
                .New(new REFLinkType
                {
                    Id = 2,
                    InternalRef = 2,
                    Title = "Strong Relationship",
                    Title1 = "Strong Relationship",
                    LinkedTitle1 = "Strong Relationship",
                    Title2 = "Strong Relationship",
                    LinkedTitle2 = "Strong Relationship",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Achievement").Id,
                })
                .Update("2", x => x.Title = "Strong Relationship")
                .New(new REFLinkType
                {
                    Id = 3,
                    InternalRef = 3,
                    Title = "Moderate Relationship",
                    Title1 = "Moderate Relationship",
                    LinkedTitle1 = "Moderate Relationship",
                    Title2 = "Moderate Relationship",
                    LinkedTitle2 = "Moderate Relationship",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Achievement").Id,
                })
                .Update("3", x => x.Title = "Moderate Relationship")
                .New(new REFLinkType
                {
                    Id = 4,
                    InternalRef = 4,
                    Title = "Weak Relationship",
                    Title1 = "Weak Relationship",
                    LinkedTitle1 = "Weak Relationship",
                    Title2 = "Weak Relationship",
                    LinkedTitle2 = "Weak Relationship",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Achievement").Id,
                })
                .Update("4", x => x.Title = "Weak Relationship")
                .New(new REFLinkType
                {
                    Id = 5,
                    InternalRef = 5,
                    Title = "Default Relationship",
                    Title1 = "Link",
                    LinkedTitle1 = "Linked",
                    Title2 = "Link",
                    LinkedTitle2 = "Linked",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Achievement").Id,
                })
                .Update("5", x => x.Title = "Default Relationship")
                .New(new REFLinkType
                {
                    Id = 6,
                    InternalRef = 6,
                    Title = "Accountable",
                    Title1 = "Account",
                    LinkedTitle1 = "Accounted by",
                    Title2 = "Accountable",
                    LinkedTitle2 = "Accountable",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = false,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id
                })
                .Update("6", x => x.Title = "Accountable")
                .New(new REFLinkType
                {
                    Id = 7,
                    InternalRef = 7,
                    Title = "Contributor",
                    Title1 = "Contribute",
                    LinkedTitle1 = "Contributed by",
                    Title2 = "Contributor",
                    LinkedTitle2 = "Contributor",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = false,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id
                })
                .Update("7", x => x.Title = "Contributor")
                .New(new REFLinkType
                {
                    Id = 8,
                    InternalRef = 8,
                    Title = "Owner",
                    Title1 = "Own",
                    LinkedTitle1 = "Owned by",
                    Title2 = "Owner",
                    LinkedTitle2 = "Owner",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id,
                    Default = true,
                })
                .UpdateDefaults("8", x =>
                {
                    // Same action as for entry 1. Entry 8 is the Owner link type that 11 of the 12
                    // REFType entries with an AutoLinkTypeId point to.
                    x.Default = true;
                })
                .Update("8", x => x.Title = "Owner")
                .New(new REFLinkType
                {
                    Id = 9,
                    InternalRef = 9,
                    Title = "Champion / Owner",
                    Title1 = "Champion / Own",
                    LinkedTitle1 = "Championed / Owned by",
                    Title2 = "Champion / Owner",
                    LinkedTitle2 = "Champion / Owner",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id
                })
                .Update("9", x => x.Title = "Champion / Owner")
                .New(new REFLinkType
                {
                    Id = 10,
                    InternalRef = 10,
                    Title = "Critical Stakeholder",
                    Title1 = "Critical Stakeholder",
                    LinkedTitle1 = "Critical Stakeholder",
                    Title2 = "Critical Stakeholder",
                    LinkedTitle2 = "Critical Stakeholder",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id
                })
                .Update("10", x => x.Title = "Critical Stakeholder")
                .New(new REFLinkType
                {
                    Id = 11,
                    InternalRef = 11,
                    Title = "Primary Responsibility",
                    Title1 = "Primary Responsibility",
                    LinkedTitle1 = "Primary Responsibility",
                    Title2 = "Primary Responsibility",
                    LinkedTitle2 = "Primary Responsibility",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id
                })
                .Update("11", x => x.Title = "Primary Responsibility")
                .New(new REFLinkType
                {
                    Id = 12,
                    InternalRef = 12,
                    Title = "Secondary Responsibility",
                    Title1 = "Secondary Responsibility",
                    LinkedTitle1 = "Secondary Responsibility",
                    Title2 = "Secondary Responsibility",
                    LinkedTitle2 = "Secondary Responsibility",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id
                })
                .Update("12", x => x.Title = "Secondary Responsibility")
                .New(new REFLinkType
                {
                    Id = 13,
                    InternalRef = 13,
                    Title = "Manager",
                    Title1 = "Report to",
                    LinkedTitle1 = "Direct Report",
                    Title2 = "Manage",
                    LinkedTitle2 = "Manager",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Individual").Id,
                    Subject2Id = RC.GetSubject("Individual").Id,
                    Default = true,
                })
                .UpdateDefaults("13", x =>
                {
                    // Entry 13 is the only Individual-to-Individual link type and the third
                    // default. Entry 14 below sets Default = false explicitly and has no
                    // UpdateDefaults action.
                    x.Default = true;
                })
                .Update("13", x => x.Title = "Manager")
                .New(new REFLinkType
                {
                    Id = 14,
                    InternalRef = 14,
                    Title = "Viewer",
                    Title1 = "View",
                    LinkedTitle1 = "Viewed by",
                    Title2 = "Viewer",
                    LinkedTitle2 = "Viewer",
                    Direction = (int)LinkDirection.UpAndDown,
                    Active = true,
                    Subject1Id = RC.GetSubject("Achievement").Id,
                    Subject2Id = RC.GetSubject("Individual").Id,
                    Default = false,
                })
                .Update("14", x => x.Title = "Viewer");
        }
    }
}
