using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    partial class AttainDbContextModelSnapshot : ModelSnapshot
    {
        public AttainDbContextModelSnapshot() {}
    }
}
