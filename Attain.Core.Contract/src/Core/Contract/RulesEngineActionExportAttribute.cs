/*
 * Marks a class for export as an IRulesEngineActionHandler, tagged with a single ActionCategory as
 * its metadata; a class may carry it only once, and subclasses do not inherit it.
 */
using Attain.Contract.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Attain.Core.Contract
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class RulesEngineActionExportAttribute : ExportAttribute<ActionCategory>
    {
        public RulesEngineActionExportAttribute(ActionCategory metadata) : base(typeof(IRulesEngineActionHandler))
        {
            Metadata = metadata;
        }
    }
}
