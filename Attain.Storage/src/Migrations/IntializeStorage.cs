using Microsoft.EntityFrameworkCore;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260520135754_IntializeStorage")]
    public partial class IntializeStorage : Migration
    {
    }
}
