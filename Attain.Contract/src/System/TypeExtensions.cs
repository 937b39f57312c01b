/*
 * Both helpers walk a type's base chain looking for a closed ExportAttribute<TMetadata>; one
 * reports whether it is there, the other returns its metadata type.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace System {
    /// <summary>
    /// Type extensions
    /// </summary>
    public static class TypeExtensions {

        /// <summary>
        /// Checks if this type is an ExportAttribute that was extended
        /// </summary>
        public static bool IsGenericExportAttribute(this Type source) {
            // The loop stops at object, or at null for types with no base such as interfaces. For
            // class A : ExportAttribute<M>, A itself fails the check, its base matches and the
            // result is true; a plain ExportAttribute reaches object and gives false.
            for (var it = source; it != null && it != typeof(object); it = it.BaseType) {
                if (it.IsGenericType && it.GetGenericTypeDefinition() == typeof(ExportAttribute<>)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the meta data type for this type assumed it was an ExportAttribute
        /// </summary>
        public static Type? GetExportMetadataType(this Type source) {
            for (var it = source; it != null && it != typeof(object); it = it.BaseType) {
                if (it.IsGenericType && it.GetGenericTypeDefinition() == typeof(ExportAttribute<>)) {
                    // For the example above this returns M.
                    return it.GetGenericArguments()[0];
                }
            }

            return null;
        }
    }
}
