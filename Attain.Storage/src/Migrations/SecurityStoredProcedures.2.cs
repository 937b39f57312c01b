using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Attain.Storage;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260721180948_SecurityStoredProcedures")]
    public partial class SecurityStoredProcedures : Migration
    {
    }
}
