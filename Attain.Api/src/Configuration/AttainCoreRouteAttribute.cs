using Microsoft.AspNetCore.Mvc;

namespace Attain.Api.Configuration;

/// <summary>
/// A MVC route attribute that conforms to Attains expected URI path
/// </summary>
public class AttainCoreRouteAttribute : RouteAttribute
{
    public AttainCoreRouteAttribute() : base("api/v{version:apiVersion}/[controller]")
    {
    }
}
