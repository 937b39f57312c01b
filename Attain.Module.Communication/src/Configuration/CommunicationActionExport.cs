/*
 * Lets a handler class be tagged with an action reference string. The attribute exports the class
 * as ICommunicationActionHandler and carries that string as its metadata.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Attain.Module.Communication.Configuration
{
    public class CommunicationActionExport : ICommunicationActionExport
    {
        public CommunicationActionExport(string actionReference)
        {
            ActionReference = actionReference;
        }

        public string ActionReference { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CommunicationActionExportAttribute : ExportAttribute<ICommunicationActionExport>
    {
        /// <summary>
        /// The export contract is the handler interface, while the metadata object is
        /// ICommunicationActionExport, which lets the factory key handlers by reference.
        /// </summary>
        public CommunicationActionExportAttribute(string actionRef) : base(typeof(ICommunicationActionHandler))
        {
            Metadata = new CommunicationActionExport(actionRef);
        }
    }
}
