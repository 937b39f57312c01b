/*
 * Marks a class for export as an IHubPluginService and records the contract type it serves, with
 * the attribute itself acting as the export metadata.
 */
using Attain.Module.Hub.Core;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Attain.Module.Hub.Configuration;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class HubPluginExportAttribute : ExportAttribute<IHubPluginExport>, IHubPluginExport
{
    public Type InterfacedType { get; private set; }

    public HubPluginExportAttribute(Type contractType) : base(typeof(IHubPluginService))
    {
        InterfacedType = contractType;

        Metadata = this;
    }
}
