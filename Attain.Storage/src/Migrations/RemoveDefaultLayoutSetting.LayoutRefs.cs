/*
 * Part of an EF Core migration tied to AttainDbContext by its attributes, holding a fixed list of
 * three layout keys.
 */
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Storage.Migrations;

[DbContext(typeof(AttainDbContext))]
[Migration("20260722080847_RemoveDefaultLayoutSetting")]
public partial class RemoveDefaultLayoutSetting : Migration
{
    /// <summary>
    /// Each key uses the general* prefix; being static readonly, one array serves every instance.
    /// </summary>
    private static readonly string[] _refs =
    {
        "general*default-mobile-layout",
        "general*default-web-layout",
        "general*default-new-ui-layout"
    };

    public RemoveDefaultLayoutSetting() { }
}
