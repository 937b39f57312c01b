using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Attain.Storage;

namespace Attain.Storage.Migrations
{
    /// <summary>
    /// Removes the DefaultLayout setting from settings table.
    /// </summary>
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260722080847_RemoveDefaultLayoutSetting")]
    public partial class RemoveDefaultLayoutSetting : Migration
    {
    }
}
