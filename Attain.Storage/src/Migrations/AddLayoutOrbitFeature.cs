/*
 * Adds the Layout Orbit feature and grants it to two licenses through raw SQL, with each insert
 * guarded so that rerunning Up changes nothing; Down removes the feature and every grant pointing
 * to it.
 */
using System;
using Attain.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Storage.Migrations
{
    /// <summary>
    /// Seeds one `REFFeature` (InternalRef 68, Layout Orbit) and `REFLicenseToFeature` grants to the
    /// licenses with InternalRef 1 and 60. Idempotent.
    /// </summary>
    /// <inheritdoc />
    [DbContext(typeof(AttainDbContext))]
    [Migration("20261110124237_AddLayoutOrbitFeature")]
    public partial class AddLayoutOrbitFeature : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The feature is inserted only if REFFeature already has rows and none with
            // InternalRef 68; on an empty table @ftr stays NULL and no grants follow. License
            // InternalRef is matched as text, and existing pairs are skipped.
            migrationBuilder.Sql(@"IF EXISTS (SELECT 1 FROM [dbo].[REFFeature])
   AND NOT EXISTS (SELECT 1 FROM [dbo].[REFFeature] WHERE [InternalRef] = 68)
BEGIN
    INSERT INTO [dbo].[REFFeature] ([Title], [InternalRef], [Order], [CreatedAt], [CreatedBy], [ModifiedAt], [ModifiedBy], [ProxyId], [Version])
    VALUES (N'Layout Orbit', 68, 1710, SYSUTCDATETIME(), 0, SYSUTCDATETIME(), 0, NULL, 1);
END

DECLARE @ftr int = (SELECT TOP 1 [Id] FROM [dbo].[REFFeature] WHERE [InternalRef] = 68);
IF @ftr IS NOT NULL
BEGIN
    INSERT INTO [dbo].[REFLicenseToFeature] ([LicenseId], [FeatureId], [CreatedAt], [CreatedBy], [ModifiedAt], [ModifiedBy], [ProxyId], [Version])
    SELECT l.[Id], @ftr, SYSUTCDATETIME(), 0, SYSUTCDATETIME(), 0, NULL, 1
    FROM [dbo].[REFLicense] l
    WHERE l.[InternalRef] IN (N'1', N'60')
      AND NOT EXISTS (SELECT 1 FROM [dbo].[REFLicenseToFeature] x WHERE x.[LicenseId] = l.[Id] AND x.[FeatureId] = @ftr);
END", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Account and license grants are deleted before the feature so that no row still
            // points at it; without a feature 68, nothing runs.
            migrationBuilder.Sql(@"DECLARE @ftr int = (SELECT TOP 1 [Id] FROM [dbo].[REFFeature] WHERE [InternalRef] = 68);
IF @ftr IS NOT NULL
BEGIN
    DELETE FROM [dbo].[CORAccountToLicenseToFeature] WHERE [FeatureId] = @ftr;
    DELETE FROM [dbo].[REFLicenseToFeature] WHERE [FeatureId] = @ftr;
    DELETE FROM [dbo].[REFFeature] WHERE [Id] = @ftr;
END", suppressTransaction: false);
        }
    }
}
