/*
 * Reads an embedded manifest resource as text, finding the assembly either directly or from a
 * type, and optionally building the resource name with string.Format. The resource is looked up
 * under the assembly's simple name joined to the given name with a dot. Any failure to find or
 * read it is rethrown as a general Exception whose message names the resource and the assembly,
 * with the original kept as the inner exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Attain.Core.Contract.Misc
{
    public class EmbResourceReader
    {
        public static string FromAssemblyOf(Type type, string resourceName)
            => FromAssembly(type.Assembly, resourceName);

        public static string FromAssemblyOf(Type type, string resourceFmt, params object[] args)
            => FromAssembly(type.Assembly, string.Format(resourceFmt, args));

        public static string FromAssemblyOf<T>(string resourceName)
            => FromAssembly(typeof(T).Assembly, resourceName);

        public static string FromAssemblyOf<T>(string resourceFmt, params object[] args)
            => FromAssembly(typeof(T).Assembly, string.Format(resourceFmt, args));

        public static string FromAssembly(Assembly asm, string resourceName)
        {
            var asmName = asm.GetName().Name;
            // For an assembly named Attain.Core.Contract and the name Templates.Mail.html, the
            // lookup key is Attain.Core.Contract.Templates.Mail.html.
            var resourceId = string.Format("{0}.{1}", asmName, resourceName);
            using (var resourceStream = asm.GetManifestResourceStream(resourceId))
                try
                {
                    if (resourceStream == null)
                        throw new InvalidOperationException("No manifest resource named '" + resourceId + "' exists in the assembly.");
                    using (var resourceReader = new StreamReader(resourceStream))
                    {
                        return resourceReader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to read embedded resource '{resourceName}' from assembly '{asm?.FullName}'. Reason: {ex.Message}", ex);
                }
        }
    }
}
