/*
 * Seeds the built-in Integration Note type and links it to the Note subject, which is found
 * through a lazily resolved RoleConfigurator.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Seed;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFTypeSeedDataProvider : SeedDataProviderBase<REFType>
{
	/// <summary>
	/// Held as Lazy so the configurator is only created when GetEntities first reads RC, not when
	/// the provider is constructed.
	/// </summary>
	private Lazy<RoleConfigurator> _lazyRoleConfigurator;
	private RoleConfigurator RC => _lazyRoleConfigurator.Value;

    public REFTypeSeedDataProvider(Lazy<RoleConfigurator> lazyRoleConfigurator) : base(e => e.InternalRef)
    {
		_lazyRoleConfigurator = lazyRoleConfigurator;
	}

    /// <summary>
    /// GetSubject("Note") must return a subject; a null result would throw on .Id.
    /// </summary>
    public override IList<SeedItem<REFType>> GetEntities()
    {
        return new List<SeedItem<REFType>>()
            .New(new REFType { InternalRef = "nis", Title = "Integration Note", BuiltIn = true, Active = true, SubjectId = RC.GetSubject("Note").Id });
    }
}
