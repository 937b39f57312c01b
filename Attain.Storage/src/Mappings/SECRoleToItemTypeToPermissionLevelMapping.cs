/*
 * Maps SECRoleToItemTypeToPermissionLevel for EF Core. The constructor uses VersionableMapping's
 * parameterless constructor. OnConfigureVersionable maps seven columns, each with an explicit name
 * so that property renames leave the schema unchanged.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECRoleToItemTypeToPermissionLevel"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECRoleToItemTypeToPermissionLevelMapping : VersionableMapping<SECRoleToItemTypeToPermissionLevel>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECRoleToItemTypeToPermissionLevelMapping"/> instance.
    /// </summary>
	public SECRoleToItemTypeToPermissionLevelMapping()
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECRoleToItemTypeToPermissionLevel> builder)
	{
		// RoleId, InheritanceRoleId, TypeId, PermissionLevelId, PermissionMask and Direction all
		// call IsRequired and are therefore non-nullable in the model.
		builder.Property(e => e.RoleId)
			.IsRequired()
			.HasColumnName("RoleId");

		builder.Property(e => e.InheritanceRoleId)
			.IsRequired()
			.HasColumnName("InheritanceRoleId");

		// InheritanceLevel is the only column here without IsRequired. Whether it accepts null
		// therefore depends on EF Core's conventions for its property type.
		builder.Property(e => e.InheritanceLevel)
			.HasColumnName("InheritanceLevel");

		builder.Property(e => e.TypeId)
			.IsRequired()
			.HasColumnName("TypeId");

		builder.Property(e => e.PermissionLevelId)
			.IsRequired()
			.HasColumnName("PermissionLevelId");

		builder.Property(e => e.PermissionMask)
			.IsRequired()
			.HasColumnName("PermissionMask");

		// Direction is required, like every column in this method except InheritanceLevel.
		builder.Property(e => e.Direction)
			.IsRequired()
			.HasColumnName("Direction");
	}
}
