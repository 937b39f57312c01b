using Attain.Module.Sources.Storage;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
namespace Attain.Module.Sources.Storage.Migrations;

[DbContext(typeof(SourcesMigrationsDbContext))]
[Migration("20260610201004_AchToArtifactChunkLinks")]
public partial class AchToArtifactChunkLinks : Migration
{
    
}
