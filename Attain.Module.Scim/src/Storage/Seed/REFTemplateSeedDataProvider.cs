/*
 * Seeds the SCIM provisioning alert email template. The header carries the {SiteName} placeholder,
 * and the HTML body is loaded from an embedded resource. The UpdateDefaults step reapplies that
 * resource to the same InternalRef, so the stored body follows the resource.
 */
using System.Collections.Generic;
using Attain.Contract.Misc;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Module.Scim.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage.Seed;

/// <summary>
/// Exported as a seed data provider with seeder priority 190.
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(190)]
public class REFTemplateSeedDataProvider : SeedDataProviderBase<REFTemplate>
{
    public REFTemplateSeedDataProvider() 
        : base(e => e.InternalRef) { }

    /// <summary>
    /// Public so other code can find the template by the same InternalRef that the seed uses.
    /// </summary>
    public const string ScimProvisioningAlert = "Scim-Provisioning-Alert";

    /// <summary>
    /// If the resource cannot be read, the new template gets an empty body. UpdateDefaults instead
    /// keeps the existing Content when the resource is null, so a missing resource never blanks a
    /// body that has already been stored.
    /// </summary>
    public override IList<SeedItem<REFTemplate>> GetEntities()
        => new List<SeedItem<REFTemplate>>()
            .New(new REFTemplate() {
                InternalRef = ScimProvisioningAlert,
                Header = "{SiteName} SCIM Provisioning Alert",
                Content = ReadTemplateResource("TplScimProvisioningAlert") ?? ""
            })
            
            .UpdateDefaults(ScimProvisioningAlert, x => {
                // Update the template to current version, keeping the HTML in a seperate resource.
                x.Content = ReadTemplateResource("TplScimProvisioningAlert") ?? x.Content;
            });
            
    /// <summary>
    /// The name pattern's {0} is filled by resourceName. For the alert, that gives
    /// Storage.Seed.Data.TplScimProvisioningAlert.html, looked up in the assembly that contains
    /// ScimDbContext.
    /// </summary>
    static string ReadTemplateResource(string resourceName)
        => EmbResourceReader.FromAssemblyOf<ScimDbContext>("Storage.Seed.Data.{0}.html", resourceName);
}
