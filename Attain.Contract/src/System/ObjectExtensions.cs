/*
 * Copies property values from one object onto another by reflection, matching properties by name
 * and exact type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace System
{
    /// <summary>
    /// Object extensions.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies source object properties back into the destination object.
        /// </summary>
        /// <param name="destinationObject">Object to recieve the property values.</param>
        /// <param name="sourceObject">Object to copy properties from.</param>
        /// <param name="overwriteAll">True to overwrite all values, or just null values. Default is true.</param>
        public static void CopyProperties(this object destinationObject, object? sourceObject, bool overwriteAll = true)
        {
            try {
                // A null source leaves the destination untouched.
                if (sourceObject != null) {
                    IEnumerable<PropertyInfo> sourceProps = sourceObject.GetType().GetRuntimeProperties();
                    List<string> sourcePropNames = sourceProps.Select(p => p.Name).ToList();

                    // A destination property is written only when the source has a property of the
                    // same name and the same declared type, and the destination property has a
                    // setter. For example, an int source property does not fill an int?
                    // destination.
                    foreach (PropertyInfo pi in destinationObject.GetType().GetRuntimeProperties()) {
                        if (sourcePropNames.Contains(pi.Name)) {
                            PropertyInfo source = sourceProps.First(srcProp => srcProp.Name == pi.Name);
                            if (source.PropertyType == pi.PropertyType) {
                                // When overwriteAll is false, only destination properties that are
                                // currently null get filled. A non-nullable value type, such as an
                                // int holding 0, is therefore never overwritten in that mode.
                                if (overwriteAll || pi.GetValue(destinationObject, null) is null) {
                                    if (pi.SetMethod is not null) {
                                        pi.SetValue(destinationObject, source.GetValue(sourceObject, null), null);
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                throw e;
            }
        }
    }
}
