// Stands in for the RaptorDB client's sign-in helper (RaptorDB.Common), as the Attain code calls it.
namespace RaptorDB.Common
{
    public static class ClientAuth
    {
        /// <summary>
        /// The mode named by the optional fifth segment of the connection setting: empty or missing is
        /// <see cref="AuthMode.Default"/>; otherwise the name of an <see cref="AuthMode"/> (case ignored).
        /// </summary>
        public static AuthMode ParseMode(string mode)
        {
            if (string.IsNullOrWhiteSpace(mode))
                return AuthMode.Default;
            if (Enum.TryParse(mode.Trim(), true, out AuthMode parsed) && Enum.IsDefined(parsed))
                return parsed;
            throw new ArgumentException($"Unknown RaptorDB authentication mode '{mode}'.", nameof(mode));
        }
    }
}
