/*
 * Reads an embedded text resource into a string. The resource is named by prefixing the assembly's
 * simple name to a dotted resource path. The overloads find the assembly from a Type or a generic
 * parameter, optionally build the name with string.Format, and all delegate to FromAssembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace Attain.Contract.Misc
{
    public class EmbResourceReader
    {
        public static string FromAssemblyOf(Type type, string resourceName)
        {
            return FromAssembly(type.Assembly, resourceName);
        }
        public static string FromAssemblyOf(Type type, string resourceFmt, params object[] args)
        {
            return FromAssembly(type.Assembly, string.Format(resourceFmt, args));
        }
        public static string FromAssemblyOf<T>(string resourceName)
        {
            return FromAssembly(typeof(T).Assembly, resourceName);
        }
        public static string FromAssemblyOf<T>(string resourceFmt, params object[] args)
        {
            return FromAssembly(typeof(T).Assembly, string.Format(resourceFmt, args));
        }
        public static string FromAssembly(Assembly asm, string resourceName)
        {
            string asmName = asm.GetName().Name;
            // Example: assembly "Attain.Contract" and name "Templates.Mail.txt" give
            // "Attain.Contract.Templates.Mail.txt", so folder separators in resourceName must be
            // dots.
            string fullResourceName = $"{asmName}.{resourceName}";
            // GetManifestResourceStream returns null for an unknown name. The StreamReader
            // constructor then throws, and the catch below turns that into the wrapped exception.
            using(var stream = asm.GetManifestResourceStream(fullResourceName))
            {
                try
                {
                    using(var reader = new StreamReader(stream))
                        return reader.ReadToEnd();
                }
                catch(Exception ex)
                {
                    // Keeps the original exception as inner and adds the short resource name and
                    // the assembly's full name to the message.
                    throw new Exception(
                        $"Unable to read embedded resource '{resourceName}' from assembly '{asm?.FullName}'. Reason: {ex.Message}",
                        ex
                    );
                }
            }
        }
    }
}
