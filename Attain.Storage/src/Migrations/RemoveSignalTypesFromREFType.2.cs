/*
 * Declares part of an Entity Framework Core migration for AttainDbContext, holding a fixed list of
 * four code strings shared by all instances.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260930100000_RemoveSignalTypesFromREFType")]
    public partial class RemoveSignalTypesFromREFType : Migration
    {
        /// <summary>
        /// Static readonly fixes the reference, but the array's elements can still be reassigned.
        /// </summary>
        private static readonly string[] _refs = new[] { "sor", "soa", "sdf", "smc" };

        /// <summary>
        /// Takes no arguments and does no setup.
        /// </summary>
        public RemoveSignalTypesFromREFType()
        {
        }
    }
}
