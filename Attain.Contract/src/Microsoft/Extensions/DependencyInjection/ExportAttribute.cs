/*
 * Marks a class for registration in the dependency container, carrying an optional contract type
 * and a lifetime scope; a generic subclass adds a metadata value. Every constructor overload
 * funnels into the two-argument form, so an omitted contract type stays null and an omitted scope
 * becomes Scoped.
 */
using System;

namespace Microsoft.Extensions.DependencyInjection {

    /// <summary>
    /// Marks a class as an export for the dependency container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ExportAttribute : Attribute {

        /// <summary>
        /// Default dependency scope.
        /// </summary>
        public const DependencyScope DefaultScope = DependencyScope.Scoped;

        /// <summary>
        /// Contract type the export is registered as.
        /// </summary>
        public Type? ContractType { get; private set; }

        /// <summary>
        /// Dependency scope of the export.
        /// </summary>
        public DependencyScope Scope { get; private set; }

        public ExportAttribute() : this(null, DependencyScope.Scoped) {
        }

        public ExportAttribute(Type? contractType) : this(contractType, DependencyScope.Scoped) {
        }

        public ExportAttribute(DependencyScope scope) : this(null, scope) {
        }

        /// <summary>
        /// AllowMultiple lets one class carry several of these attributes, each with its own
        /// contract type and scope. Inherited is false, so subclasses of a marked class do not pick
        /// the marking up.
        /// </summary>
        public ExportAttribute(Type? contractType, DependencyScope scope) {
            ContractType = contractType;
            Scope = scope;
        }
    }

    /// <summary>
    /// Marks a class as an export carrying metadata.
    /// </summary>
    /// <typeparam name="TMetadata">Metadata type.</typeparam>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ExportAttribute<TMetadata> : ExportAttribute {

        /// <summary>
        /// Export metadata.
        /// </summary>
        public TMetadata Metadata { get; set; } = default!;

        public ExportAttribute() : this(null, DependencyScope.Scoped) {
        }

        public ExportAttribute(Type? contractType) : this(contractType, DependencyScope.Scoped) {
        }

        public ExportAttribute(DependencyScope scope) : this(null, scope) {
        }

        /// <summary>
        /// Metadata is not a constructor argument: it is set through a named argument where the
        /// attribute is applied, and GetExportMetadataType recovers its type from this generic
        /// base.
        /// </summary>
        public ExportAttribute(Type? contractType, DependencyScope scope) : base(contractType, scope) {
        }
    }
}
