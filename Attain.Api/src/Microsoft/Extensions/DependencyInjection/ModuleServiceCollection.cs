using System.Collections;
using Attain.Contract.Configuration;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The service collection a module configures: the builder's own collection, plus the module's
/// choice whether the exports of its assembly are still discovered (on unless the module turns it off).
/// </summary>
public class ModuleServiceCollection : IModuleServiceCollection, IModuleBuilder
{
    private readonly IServiceCollection _services;

    public ModuleServiceCollection(IServiceCollection services) => _services = services;

    public bool AutoDiscover { get; private set; } = true;

    public void AutoDiscoverDependencies(bool auto) => AutoDiscover = auto;

    public ServiceDescriptor this[int index] { get => _services[index]; set => _services[index] = value; }
    public int Count => _services.Count;
    public bool IsReadOnly => _services.IsReadOnly;
    public void Add(ServiceDescriptor item) => _services.Add(item);
    public void Clear() => _services.Clear();
    public bool Contains(ServiceDescriptor item) => _services.Contains(item);
    public void CopyTo(ServiceDescriptor[] array, int arrayIndex) => _services.CopyTo(array, arrayIndex);
    public IEnumerator<ServiceDescriptor> GetEnumerator() => _services.GetEnumerator();
    public int IndexOf(ServiceDescriptor item) => _services.IndexOf(item);
    public void Insert(int index, ServiceDescriptor item) => _services.Insert(index, item);
    public bool Remove(ServiceDescriptor item) => _services.Remove(item);
    public void RemoveAt(int index) => _services.RemoveAt(index);
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class ModuleTypeExtensions
{
    /// <summary>
    /// Creates the module of type <paramref name="module"/> and lets it configure the services.
    /// True when the module took over its assembly's registrations (it turned discovery off);
    /// <paramref name="count"/> is the number of registrations it added.
    /// </summary>
    public static bool TryConfigure(this Type module, IServiceCollection services, out int count)
    {
        var collection = new ModuleServiceCollection(services);
        var before = services.Count;
        ((IModule)Activator.CreateInstance(module)!).Configure(collection);
        count = services.Count - before;
        return !collection.AutoDiscover;
    }
}
