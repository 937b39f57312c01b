/*
 * Seeds the Production and Draft workspaces, both active, keying each by the pair of Title and
 * Type, so both fields identify an item. Only the Production entry has Production set to true.
 */
#nullable enable

using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class CORWorkspaceSeedDataProvider : SeedDataProviderBase<CORWorkspace>
{
    public CORWorkspaceSeedDataProvider() : base(e => new { e.Title, e.Type })
    {
    }

    public override IList<SeedItem<CORWorkspace>> GetEntities()
    {
        var result = new List<SeedItem<CORWorkspace>>();

        result.New(new CORWorkspace { Title = "Production", Active = true, Production = true, Type = WorkspaceType.Production });
        result.New(new CORWorkspace { Title = "Draft", Active = true, Production = false, Type = WorkspaceType.Draft });

        return result;
    }
}
