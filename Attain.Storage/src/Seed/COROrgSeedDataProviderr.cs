/*
 * Seeds at most one COROrg, with Id 1 and the title from settings. Its type is the "org" REFType
 * and its status is the first open status of the Organization subject.
 */
#nullable enable

using Attain.Contract;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Organizations)]
public class COROrgSeedDataProviderr : SeedDataProviderWithContextBase<COROrg, AttainDbContext>
{
    private readonly Lazy<RoleConfigurator> _lazyRoleConfigurator;
    private readonly AttainSettings _attainSettings;
    private RoleConfigurator RC => _lazyRoleConfigurator.Value;

    public COROrgSeedDataProviderr(Lazy<RoleConfigurator> lazyRoleConfigurator, AttainSettings attainSettings) : base(e => e.Id)
    {
        _lazyRoleConfigurator = lazyRoleConfigurator;
        _attainSettings = attainSettings;
    }

    /// <summary>
    /// The seeded row carries an explicit Id of 1, which is also the provider's key.
    /// </summary>
    protected override bool RequiresIdentityInsert => true;

    public override IList<SeedItem<COROrg>> GetEntities()
    {
        var result = new List<SeedItem<COROrg>>();

        var orgName = _attainSettings.Storage?.SeedOrganization;
        // Reading RC creates the lazy RoleConfigurator on first use. These lookups run even when
        // no name is configured.
        var orgSubjectId = RC.GetSubject("Organization").Id;
        var orgItemType = db.Set<REFType>().SingleOrDefault(t => t.InternalRef == $"org");
        // A null or empty SeedOrganization yields an empty list. The ! operators let a missing
        // type or status through as null.
        if (!string.IsNullOrEmpty(orgName))
            result.New(new COROrg { Id = 1, Title = orgName ?? "", ItemType = orgItemType!, Status = db.Set<REFStatus>().FirstOrDefault(s => s.Open == true && s.SubjectId == orgSubjectId)!} );

        return result;
    }
}
