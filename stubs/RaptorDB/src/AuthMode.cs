// Stands in for the authentication mode of the RaptorDB client (RaptorDB.Common), as the Attain code names it.
namespace RaptorDB.Common
{
    /// <summary>How the client signs in to the RaptorDB server.</summary>
    public enum AuthMode
    {
        /// <summary>The server's default sign-in (user and password).</summary>
        Default = 0,
    }
}
