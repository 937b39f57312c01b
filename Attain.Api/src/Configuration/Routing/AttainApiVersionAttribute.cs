using System.Globalization;
using Asp.Versioning;

namespace Attain.Api.Configuration.Routing;

/// <summary>
/// An API Version Attribute requiring a String version to be passed which complies with Attain's date versioning scheme (yyyyMMdd)
/// </summary>
public class AttainApiVersionAttribute : ApiVersion
{
    public AttainApiVersionAttribute(string version = "7") : base(DateOnly.ParseExact(version, "yyyyMMdd", CultureInfo.InvariantCulture), null) { }
}
