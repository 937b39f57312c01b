using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    public partial class FixedMappings : Migration
    {
    }
}
