/*
 * Class attribute that passes an optional contract type and a DependencyScope on to
 * ExportAttribute. AllowMultiple permits several on one class, and Inherited false keeps
 * subclasses from picking them up.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Contract;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public class StorageExportAttribute : ExportAttribute
{
    /// <summary>
    /// Every constructor ends at the two-argument one, with the contract defaulting to null and the
    /// scope to DependencyScope.Instance.
    /// </summary>
    public StorageExportAttribute() : this(null)
    { }
    public StorageExportAttribute(Type? contractType) : this(contractType, DependencyScope.Instance)
    { }
    public StorageExportAttribute(DependencyScope scope) : this(null, scope)
    { }
    public StorageExportAttribute(Type? contractType, DependencyScope scope) : base(contractType, scope)
    { }
}

/// <summary>
/// Fixes the contract to TContract.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public class StorageExportAttribute<TContract> : StorageExportAttribute
{
    public StorageExportAttribute() : base(typeof(TContract))
    { }
    public StorageExportAttribute(DependencyScope scope) : base(typeof(TContract), scope)
    { }
}
