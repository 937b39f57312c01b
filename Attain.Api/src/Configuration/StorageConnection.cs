using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration;

/// <summary>
/// A Storage implementation of <see cref="IStorageConnection"/>
/// </summary>
[Export(typeof(IStorageConnection))]
public class StorageConnection : IStorageConnection
{
    private readonly StorageConnectionProvider _provider = null;

    public StorageConnection(StorageConnectionProvider provider)
    {
        _provider = provider;
    }

    /// <summary>
    /// Get Connection String
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>A string value.</returns>
    public string GetConnectionString(string name)
    {
        return _provider?.GetConnectionString(name);
    }
}
