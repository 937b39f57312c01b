// Stand-in for Microsoft.EntityFrameworkCore.SqlServer: the model-builder extension that model
// snapshots call. It records the identity seed and increment as annotations; SQLite numbers
// integer keys by itself.
using Microsoft.EntityFrameworkCore.SqlServer.Metadata.Internal;

namespace Microsoft.EntityFrameworkCore;

public static class SqlServerModelBuilderExtensions
{
    public static ModelBuilder UseIdentityColumns(this ModelBuilder modelBuilder, long seed = 1, int increment = 1)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);
        modelBuilder.HasAnnotation(SqlServerAnnotationNames.IdentitySeed, seed);
        modelBuilder.HasAnnotation(SqlServerAnnotationNames.IdentityIncrement, increment);
        return modelBuilder;
    }
}
