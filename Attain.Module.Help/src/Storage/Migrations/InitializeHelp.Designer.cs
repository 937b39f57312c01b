using Attain.Module.Help.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Attain.Module.Help.Storage.Migrations
{
    [DbContext(typeof(HelpDbContext))]
    [Migration("20250716092410_InitializeHelp")]
    public partial class InitializeHelp : Migration
    {
    }
}
