namespace Attain.Contract

{
    /// <summary>
    /// Provides information about the current program's assembly.
    /// </summary>
    public sealed class AssemblyInfo
    {

        /// <summary>
        /// The product file version.
        /// </summary>
        public const string ProductFileVersion = "7.5.1112";
    }
}
