/*
 * Supplies the fixed list of REFFeature reference rows that the storage seeding works from, each
 * identified by its InternalRef number. The class is exported under the ISeedDataProvider contract
 * and tagged with the Features seeding priority. Its constructor passes InternalRef to the base
 * class as the item key. GetEntities builds every row in one fluent chain: New adds a feature, and
 * an Update or UpdateDefaults call placed after it names that same feature by its InternalRef
 * written as a string and changes fields through a lambda.
 */
namespace Attain.Storage.Seed;

using System.Collections.Generic;

using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The export attribute publishes the type under the ISeedDataProvider contract rather than under
/// its own class, so it is reached through that interface. The second attribute tags it with the
/// Features member of the seeder's priority enum.
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Features)]
public class REFFeatureSeedDataProvider : SeedDataProviderBase<REFFeature>
{
    /// <summary>
    /// InternalRef is handed to the base as the key selector for REFFeature items. The string
    /// arguments of the Update and UpdateDefaults calls below use that same number as text, so "14"
    /// refers to the row created with InternalRef = 14.
    /// </summary>
    public REFFeatureSeedDataProvider()
        : base(e => e.InternalRef) { }

    /// <summary>
    /// Builds a new list on each call, with InternalRef running from 1 to 67, each value used once.
    /// Order is set separately from InternalRef and does not follow it: InternalRef 1 has Order
    /// 4110 while InternalRef 12 has Order 10. Order is also not unique, since 39 and 48 both use
    /// 230 and 56 and 57 both use 8410.
    /// </summary>
    public override IList<SeedItem<REFFeature>> GetEntities()
    {
        // Each New, Update and UpdateDefaults call is made on the result of the previous one, so
        // the whole chain forms a single expression whose final value is returned. Several
        // follow-up calls give a Title different from the one in New. For example, 54 is created
        // as "Achievement Sources" and then set to "Integrated Systems". For 6 and 41, the Update
        // sets the same Title that New already gives.
        return new List<SeedItem<REFFeature>>()
            .New(new REFFeature { InternalRef = 1, Title = "Site Administration Multiple Accounts", Order = 4110 })
            .New(new REFFeature { InternalRef = 2, Title = "Site Administration Local Storage", Order = 4210 })
            .New(new REFFeature { InternalRef = 3, Title = "Layout Home", Order = 1510 })
            .New(new REFFeature { InternalRef = 4, Title = "Layout List", Order = 1540 })
            .New(new REFFeature { InternalRef = 5, Title = "Layout Item", Order = 1570 })
            .New(new REFFeature { InternalRef = 6, Title = "Layout Network", Order = 1600 })
            .Update("6", x => x.Title = "Layout Network")
            .New(new REFFeature { InternalRef = 7, Title = "Layout Nested", Order = 1630 })
            .New(new REFFeature { InternalRef = 8, Title = "Layout Graphical", Order = 1660 })
            .New(new REFFeature { InternalRef = 9, Title = "Layout X-Matrix", Order = 1690 })
            .New(new REFFeature { InternalRef = 10, Title = "Achievement Notes", Order = 1720 })
            .New(new REFFeature { InternalRef = 11, Title = "Achievement Add Notes", Order = 1750 })
            .New(new REFFeature { InternalRef = 12, Title = "Achievement Item Types", Order = 10 })
            .New(new REFFeature { InternalRef = 13, Title = "Achievement Deliverable Targets", Order = 40 })
            .New(new REFFeature { InternalRef = 14, Title = "Achievement Hyperlinks", Order = 70 })
            .UpdateDefaults("14", x =>
            {
                // This lambda changes both fields of the row created with InternalRef 14,
                // replacing the "Achievement Hyperlinks" title passed to New.
                x.Title = "Achievement Add Hyperlink Attachments";
                // Moves the row from the Order 70 given in New to 640. That places it between
                // "Achievement Add File Attachments" at 630 and "Achievement Add SharePoint
                // Attachments" at 650, beside the other attachment features.
                x.Order = 640;
            })
            .New(new REFFeature { InternalRef = 15, Title = "Achievement To Individual Linking", Order = 100 })
            .New(new REFFeature { InternalRef = 16, Title = "Achievement To Achievement Linking", Order = 130 })
            .New(new REFFeature { InternalRef = 17, Title = "Achievement Agreement", Order = 160 })
            .New(new REFFeature { InternalRef = 18, Title = "Achievement Filters", Order = 190 })
            .New(new REFFeature { InternalRef = 19, Title = "Achievement Next Date", Order = 220 })
            .New(new REFFeature { InternalRef = 20, Title = "Create Options", Order = 2010 })
            .New(new REFFeature { InternalRef = 21, Title = "Site Facilitation", Order = 4520 })
            .New(new REFFeature { InternalRef = 22, Title = "Achievement To Individual Add Linking", Order = 110 })
            .New(new REFFeature { InternalRef = 23, Title = "Individual Signed In User Menu Detail", Order = 510 })
            .New(new REFFeature { InternalRef = 24, Title = "Achievement Deliverables", Order = 540 })
            .UpdateDefaults("24", x => x.Title = "Achievement Multiple Deliverables")
            .New(new REFFeature { InternalRef = 25, Title = "Achievement Indicators", Order = 570 })
            .New(new REFFeature { InternalRef = 26, Title = "Achievement Attachments", Order = 600 })
            .New(new REFFeature { InternalRef = 27, Title = "Achievement Add Attachments", Order = 630 })
            .UpdateDefaults("27", x => x.Title = "Achievement Add File Attachments")
            .New(new REFFeature { InternalRef = 28, Title = "Search", Order = 2510 })
            .New(new REFFeature { InternalRef = 29, Title = "Filter Default Favorite", Order = 1800 })
            .New(new REFFeature { InternalRef = 30, Title = "Site Configuration", Order = 3510 })
            .New(new REFFeature { InternalRef = 31, Title = "Site Administration", Order = 4010 })
            .New(new REFFeature { InternalRef = 32, Title = "Site Management", Order = 4510 })
            .New(new REFFeature { InternalRef = 33, Title = "Help Edit Wiki", Order = 3010 })
            .New(new REFFeature { InternalRef = 34, Title = "Achievement History", Order = 3040 })
            .New(new REFFeature { InternalRef = 35, Title = "Individual External Bonus", Order = 620 })
            .New(new REFFeature { InternalRef = 36, Title = "Achievement Type Hoshin Outcome", Order = 4700 })
            .New(new REFFeature { InternalRef = 37, Title = "Achievement Force Level", Order = 5700 })
            .New(new REFFeature { InternalRef = 38, Title = "Reports", Order = 5800 })
            .New(new REFFeature { InternalRef = 39, Title = "Achievement Image", Order = 230 })
            .New(new REFFeature { InternalRef = 40, Title = "Individual Edit", Order = 500 })
            .New(new REFFeature { InternalRef = 41, Title = "Peer View Access (needs manual security recalc)", Order = 6700 })
            .Update("41", x => x.Title = "Peer View Access (needs manual security recalc)")
            .New(new REFFeature { InternalRef = 42, Title = "Peer View Access Edit", Order = 6800 })
            .New(new REFFeature { InternalRef = 43, Title = "Peer View Access Nested", Order = 6900 })
            .New(new REFFeature { InternalRef = 44, Title = "Individual Attachments", Order = 520 })
            .New(new REFFeature { InternalRef = 45, Title = "Individual Add Attachments", Order = 530 })
            .New(new REFFeature { InternalRef = 46, Title = "Proxy Individual With No Account", Order = 7100 })
            .New(new REFFeature { InternalRef = 47, Title = "Customer Data Synchronization", Order = 8100 })
            .New(new REFFeature { InternalRef = 48, Title = "Achievement Security", Order = 230 })
            .New(new REFFeature { InternalRef = 49, Title = "Layout Stacked", Order = 1695 })
            .New(new REFFeature { InternalRef = 50, Title = "Review Achievements", Order = 8200 })
            .New(new REFFeature { InternalRef = 51, Title = "Unlink Manager Or Owner", Order = 8300 })
            .New(new REFFeature { InternalRef = 52, Title = "New Layout Switch", Order = 8400 })
            .New(new REFFeature { InternalRef = 53, Title = "Inactive Individuals Settings", Order = 8500 })
            .Update("53", x => x.Title = "Inactive Individuals Settings - Default: OFF")
            .New(new REFFeature { InternalRef = 54, Title = "Achievement Sources", Order = 600 })
            .Update("54", x => x.Title = "Integrated Systems")
            .New(new REFFeature { InternalRef = 55, Title = "Achievement Sources Edit", Order = 630 })
            .Update("55", x => x.Title = "Integrated Systems Edit")
            .New(new REFFeature { InternalRef = 56, Title = "Alpha Release Mode", Order = 8410 })
            .New(new REFFeature { InternalRef = 57, Title = "Beta Release Mode", Order = 8410 })
            .New(new REFFeature { InternalRef = 58, Title = "Achievement Add SharePoint Attachments", Order = 650 })
            .New(new REFFeature { InternalRef = 59, Title = "Achievement Add Teams Chat", Order = 660 })
            .New(new REFFeature { InternalRef = 60, Title = "Inactive Individuals Settings - Default: ON", Order = 8550 })
            .New(new REFFeature { InternalRef = 61, Title = "Help System Editor", Order = 9001 })
            .New(new REFFeature { InternalRef = 62, Title = "Help System Manager", Order = 9003 })
            .New(new REFFeature { InternalRef = 63, Title = "Help System Admin", Order = 9005 })
            .New(new REFFeature { InternalRef = 64, Title = "Layout Grid", Order = 1700 })
            .New(new REFFeature { InternalRef = 65, Title = "AI Chat Access", Order = 9500 })
            .New(new REFFeature { InternalRef = 66, Title = "SRS Access", Order = 9520 })
            .New(new REFFeature { InternalRef = 67, Title = "AI Voice Assistant (Attain Live)", Order = 9540 })
            ;
    }
}
