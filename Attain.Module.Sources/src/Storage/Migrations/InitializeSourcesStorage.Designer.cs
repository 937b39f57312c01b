using Attain.Module.Sources.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    [DbContext(typeof(SourcesMigrationsDbContext))]
    [Migration("20260521004530_InitializeSourcesStorage")]
    public partial class InitializeSourcesStorage : Migration
    {
    }
}
