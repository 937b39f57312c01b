using Attain.Contract.Misc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Storage.Migrations;

public static class DbMigrationExtensions
{
    public static string ReadSqlScript(this Migration migration, string resourceName)
    {
        return EmbResourceReader.FromAssemblyOf<AttainDbContext>("Migrations.Seed.{0}.sql", resourceName);
    }
}
