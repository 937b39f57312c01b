using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.AI.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AiAttainMigrationsDbContext))]
    [Migration("20260521003913_InitializeAiStorage")]
    public partial class InitializeAiStorage : Migration
    {
    }
}
