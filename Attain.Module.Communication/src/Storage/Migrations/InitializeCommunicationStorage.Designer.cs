using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Communication.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CommunicationMigrationsDbContext))]
    [Migration("20260521004056_InitializeCommunicationStorage")]
    public partial class InitializeCommunicationStorage : Migration
    {
    }
}
