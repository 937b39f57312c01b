// Stand-in for Microsoft.EntityFrameworkCore.SqlServer: the property-builder extension that
// migration designers and snapshots call. An identity column is a value generated on add; the
// seed and increment are kept as annotations.
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata.Internal;

namespace Microsoft.EntityFrameworkCore;

public static class SqlServerPropertyBuilderExtensions
{
    public static PropertyBuilder UseIdentityColumn(this PropertyBuilder propertyBuilder, long seed = 1, int increment = 1)
    {
        ArgumentNullException.ThrowIfNull(propertyBuilder);
        propertyBuilder.ValueGeneratedOnAdd();
        propertyBuilder.HasAnnotation(SqlServerAnnotationNames.IdentitySeed, seed);
        propertyBuilder.HasAnnotation(SqlServerAnnotationNames.IdentityIncrement, increment);
        return propertyBuilder;
    }
}
