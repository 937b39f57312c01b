/*
 * Marks a class for export as an IHubActionTargetHandler, tagged with the target string that
 * handlers are looked up by.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Attain.Module.Hub.Configuration;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class HubActionTargetExportAttribute : ExportAttribute<IHubActionTargetExport>, IHubActionTargetExport
{
    public string Target { get; private set; }

    public HubActionTargetExportAttribute(string target) : base(typeof(IHubActionTargetHandler))
    {
        Target = target;

        // The attribute itself serves as the export metadata.
        Metadata = this;
    }
}
