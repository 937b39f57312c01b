namespace Attain.Api.Configuration;

/// <summary>
/// StorageConnectionProvider Class
/// </summary>
public class StorageConnectionProvider
{
    private readonly Microsoft.AspNetCore.Builder.WebApplicationBuilder _applicationBuilder;

    /// <summary>
    /// StorageConnectionProvider Constructor
    /// </summary>
    public StorageConnectionProvider(Microsoft.AspNetCore.Builder.WebApplicationBuilder applicationBuilder)
    {
        _applicationBuilder = applicationBuilder;
    }

    /// <summary>
    /// Get Connection String
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>A string.</returns>
    public string GetConnectionString(string name)
    {
        return _applicationBuilder?.Configuration?.GetConnectionString(name);
    }
}
