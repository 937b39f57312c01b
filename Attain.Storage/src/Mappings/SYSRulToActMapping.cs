/*
 * Maps SYSRulToAct onto the SYSRulToAct table, keyed by Id, with required RuleId and ActionId
 * columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSRulToActMapping : VersionableMapping<SYSRulToAct>, IAttainStorageMapping
{
    public SYSRulToActMapping()
        : base("SYSRulToAct", e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSRulToAct> builder)
    {
        // IsRequired makes both columns non-nullable in the model. Their names follow the
        // properties through nameof, so a rename changes the schema.
        builder.Property(e => e.RuleId).HasColumnName(nameof(SYSRulToAct.RuleId)).IsRequired();
        builder.Property(e => e.ActionId).HasColumnName(nameof(SYSRulToAct.ActionId)).IsRequired();
    }
}
