/*
 * Maps SYSRule onto the SYSRule table, keyed by Id. It configures the rule's columns and its three
 * one-to-many relationships, to RuleToWho, RuleToInd and RuleToAction rows, each joined through
 * the dependent's RuleId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSRuleMapping : VersionableMapping<SYSRule>, IAttainStorageMapping
{
    public SYSRuleMapping()
        : base("SYSRule", e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSRule> builder)
    {
        builder.Property(e => e.EventCondition).HasColumnName(nameof(SYSRule.EventCondition));
        builder.Property(e => e.JobId).HasColumnName(nameof(SYSRule.JobId));
        // Immediate, Active and Type are required. EventCondition and JobId are left to their
        // property types for nullability.
        builder.Property(e => e.Immediate).HasColumnName(nameof(SYSRule.Immediate)).IsRequired();
        builder.Property(e => e.Active).HasColumnName(nameof(SYSRule.Active)).IsRequired();
        builder.Property(e => e.Type).HasColumnName(nameof(SYSRule.Type)).IsRequired();
        
        // Each relationship is required, so a dependent row cannot exist without its rule. By EF
        // Core's default for required relationships, deleting a rule cascades to these rows.
        builder.HasMany(e => e.RuleToWho)
            .WithOne(x => x.Rule)
            .HasForeignKey(x => x.RuleId)
            .IsRequired();

        builder.HasMany(e => e.RuleToInd)
            .WithOne(x => x.Rule)
            .HasForeignKey(x => x.RuleId)
            .IsRequired();

        builder.HasMany(e => e.RuleToAction)
            .WithOne(x => x.Rule)
            .HasForeignKey(x => x.RuleId)
            .IsRequired();
    }
}
