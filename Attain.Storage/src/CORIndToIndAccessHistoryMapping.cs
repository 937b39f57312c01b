/*
 * Registers the history mapping for CORIndToIndAccessHistory as an IAttainStorageMapping and
 * passes CORIndToInd_AccessHistory to the base mapping.
 */
#nullable enable

using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace Attain.Storage;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORIndToIndAccessHistoryMapping : HistoryMapping<CORIndToIndAccessHistory>, IAttainStorageMapping
{
    public CORIndToIndAccessHistoryMapping() : base("CORIndToInd_AccessHistory")
    {
    }

    /// <summary>
    /// Left empty, so only the base mapping's configuration applies.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<CORIndToIndAccessHistory> builder)
    {
    }
}
