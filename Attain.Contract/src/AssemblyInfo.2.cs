using System.Reflection;

namespace Attain.Contract
{
    /// <summary>
    /// Assembly information.
    /// </summary>
    public sealed class AssemblyInfo
    {
        /// <summary>
        /// Product file version.
        /// </summary>
        public const string ProductFileVersion = "7.5.1021";
    }
}
