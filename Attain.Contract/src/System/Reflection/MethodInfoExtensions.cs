/*
 * Reflection helpers on interface methods. One substitutes call arguments into a text template
 * through TokenFormatter; the other finds the attributes on the method that a given instance uses
 * to implement an interface method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Attain;
using Attain.Contract.Misc;

namespace System.Reflection {

    public static class MethodInfoExtensions {

        /// <summary>
        /// Same as the four-argument overload with replaceEmpty set to false.
        /// </summary>
        public static string ReplaceTokens(this MethodInfo targetMethod, string info, object?[]? args) {
            return targetMethod.ReplaceTokens(info, args, false);
        }

        public static string ReplaceTokens(this MethodInfo targetMethod, string info, object?[]? args, bool replaceEmpty) {
            ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));
            ArgumentNullException.ThrowIfNull(info, nameof(info));

            // After the null checks on the method and the template, a null argument array returns
            // the template unchanged.
            if (args is null) {
                return info;
            }

            return TokenFormatter.Format(info, targetMethod, args, replaceEmpty);
        }

        /// <summary>
        /// Gets the attributes for a specified instance using its implementation of the declaring interface
        /// </summary>
        /// <returns>IEnumerable of attributes</returns>
        public static IEnumerable<Attribute> GetAttributesForInstance(this MethodInfo targetMethod, object? instance) {
            ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));
            ArgumentNullException.ThrowIfNull(instance, nameof(instance));

            var type = instance.GetType();

            // The instance's type must list the method's declaring interface among its interfaces,
            // otherwise an ArgumentException is thrown.
            if (!type.GetInterfaces().Contains(targetMethod.DeclaringType)) {
                throw new ArgumentException("Type doesn't implement the interface");
            }

            var declaringType = targetMethod.DeclaringType ?? throw new AttainReflectionException("Unable to get declaring type for " + targetMethod.Name);
            // The interface map lists interface methods and their implementations at matching
            // positions, so the index found in InterfaceMethods picks the implementing method in
            // TargetMethods.
            var interfaceMap = type.GetInterfaceMap(declaringType);
            var index = Array.IndexOf(interfaceMap.InterfaceMethods, targetMethod);

            // A method not found in the map gives an empty sequence rather than an error.
            if (index == -1) {
                return Array.Empty<Attribute>();
            }

            return Attribute.GetCustomAttributes(interfaceMap.TargetMethods[index]);
        }
    }
}
