/*
 * Deletes three account default settings, identified by internal reference, together with the
 * account settings and history rows that point to them. The statements run in order: history and
 * live rows are removed first, then the defaults. Each child delete finds its rows by joining to
 * the default records, so it needs those records to still exist. Down is empty, so reverting this
 * migration leaves the rows deleted.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260722080847_RemoveDefaultLayoutSetting")]
    public partial class RemoveDefaultLayoutSetting : Migration
    {
        /// <summary>
        /// Each entry is matched against AccountDefaultSetting.InternalRef in all four statements.
        /// Adding an entry here widens every delete.
        /// </summary>
        private static readonly string[] _refs = new[]
        {
            "SETTING_ACCT_ESTABLISHMENT_DISCOUNT_LAYOUT",
            "SETTING_ACCT_EMPLOYEE_DISCOUNT_LAYOUT",
            "SETTING_ACCT_ITEM_DISCOUNT_LAYOUT",
        };

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Builds the SQL IN list shared by all four statements: each reference becomes a
            // Unicode literal, giving "N'SETTING_ACCT_ESTABLISHMENT_DISCOUNT_LAYOUT',
            // N'SETTING_ACCT_EMPLOYEE_DISCOUNT_LAYOUT', N'SETTING_ACCT_ITEM_DISCOUNT_LAYOUT'".
            var refList = string.Join(", ", _refs.Select(r => $"N'{r}'"));

            // 1. Xóa history trước (tham chiếu setting)
            migrationBuilder.Sql($@"DELETE AccSetH
FROM AccountSetting_History AccSetH
INNER JOIN AccountDefaultSetting ADS ON ADS.Id = AccSetH.DefaultId
WHERE ADS.InternalRef IN ({refList});");

            // 2. Xóa live setting
            migrationBuilder.Sql($@"DELETE AccSet
FROM AccountSetting AccSet
INNER JOIN AccountDefaultSetting ADS ON ADS.Id = AccSet.DefaultId
WHERE ADS.InternalRef IN ({refList});");

            // 3. Xóa history của AccountDefaultSetting
            migrationBuilder.Sql($@"DELETE ADH
FROM AccountDefaultSetting_History ADH
INNER JOIN AccountDefaultSetting ADS ON ADS.Id = ADH.Id
WHERE ADS.InternalRef IN ({refList});");

            // 4. Cuối cùng xóa bản ghi chính
            migrationBuilder.Sql($@"DELETE FROM AccountDefaultSetting
WHERE InternalRef IN ({refList});");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
