/*
 * Declares an Entity Framework Core migration bound to AttainDbContext; EF orders and records
 * applied migrations by the Migration attribute's id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    [Migration("20261007120000_NestedLayoutModeL1")]
    public partial class NestedLayoutModeL1 : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a parameterless constructor.
        /// </summary>
        public NestedLayoutModeL1()
        {
        }
    }
}
