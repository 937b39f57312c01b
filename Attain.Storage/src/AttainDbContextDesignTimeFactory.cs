/*
 * Builds an AttainDbContext for EF Core design-time tools, outside dependency injection. The
 * connection string comes from the ATTAIN_DESIGN_CONNECTION environment variable, or from a local
 * default when the variable is unset. Mapping types in the assembly are found by reflection, and
 * stub connection and account objects stand in for the runtime services.
 */
#nullable enable

using Attain.Contract;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Attain.Storage;

public class AttainDbContextDesignTimeFactory : IDesignTimeDbContextFactory<AttainDbContext>
{
    private const string DefaultConnection = "Data Source=.;Initial Catalog=sp_appledemo;Integrated Security=SSPI;MultipleActiveResultSets=true;TrustServerCertificate=true;";

    public AttainDbContext CreateDbContext(string[] args)
    {
        var cs = Environment.GetEnvironmentVariable("ATTAIN_DESIGN_CONNECTION") ?? DefaultConnection;
        // Only concrete IAttainStorageMapping types with a public parameterless constructor
        // qualify, because Activator.CreateInstance needs one; each instance is created lazily.
        var mappings = typeof(AttainDbContext).Assembly
            .GetTypes()
            .Where(t => !t.IsAbstract && typeof(IAttainStorageMapping).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) is not null)
            .Select(t => new Lazy<IAttainStorageMapping>(() => (IAttainStorageMapping)Activator.CreateInstance(t)!))
            .ToList();

        return new AttainDbContext(new DesignTimeConnection(cs), mappings, new DesignTimeAccountContext());
    }

    private sealed class DesignTimeConnection : IStorageConnection
    {
        private readonly string _connectionString;
        public DesignTimeConnection(string connectionString) => _connectionString = connectionString;
        /// <summary>
        /// The name argument is ignored, so every name gets the same string.
        /// </summary>
        public string GetConnectionString(string name) => _connectionString;
    }

    private sealed class DesignTimeAccountContext : IAccountContext
    {
        /// <summary>
        /// All members return null, because design time has no account, request or service.
        /// </summary>
        public Attain.Contract.Models.AccountContextModel? Current => null;

        public Attain.Contract.Models.RequestContextModel? Request => null;
        public IAccountContextService? Service => null;
    }
}
