// Stand-in for Microsoft.EntityFrameworkCore.SqlServer: the namespace that migration designers
// import, with the annotation names that the stand-in's model extensions write.
namespace Microsoft.EntityFrameworkCore.SqlServer.Metadata.Internal;

public static class SqlServerAnnotationNames
{
    public const string Prefix = "SqlServer:";
    public const string IdentitySeed = Prefix + "IdentitySeed";
    public const string IdentityIncrement = Prefix + "IdentityIncrement";
}
