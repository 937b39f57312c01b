/*
 * An attribute for classes that extends ExportAttribute, forwarding the contract type and optional
 * scope to the base and keeping a second interface type of its own.
 */
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// This is a developer extended marker version of the Microsoft.Extensions.DependencyInjection.ExportAttribute that is used to expose a named interface type.
    /// UPDATE: Removed the `sealed` modifier to allow for class extension in implementations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ServiceExportAttribute : ExportAttribute, IServiceExport
    {
        /// <summary>
        /// Gets or sets the Interface type to represent contracts implemented by the attributed class.
        /// </summary>
        /// <value>The Interface type to represent contracts implemented by the attributed class.</value>
        public Type InterfacedType { get; set; }

        /// <summary>
        /// interfacedType is stored as given. Nothing here checks that the attributed class
        /// implements it.
        /// </summary>
        public ServiceExportAttribute(Type contractType, Type interfacedType)
            : base(contractType)
        {
            InterfacedType = interfacedType;
        }

        /// <summary>
        /// Same as above, but the DependencyScope is also passed to the base attribute.
        /// </summary>
        public ServiceExportAttribute(Type contractType, Type interfacedType, DependencyScope scope)
            : base(contractType, scope)
        {
            InterfacedType = interfacedType;
        }
    }
}
