namespace Attain.Module.AI.Core.Chats
{
    /// <summary>
    /// Ownership scope for chat search — mirrors the Chats endpoint's <c>MineOnly</c> semantics.
    /// </summary>
    public enum ChatSearchScope
    {
        /// <summary>Every chat the specific caller may read.</summary>
        All,

        /// <summary>Only chats the caller owns.</summary>
        Own,

        /// <summary>Only chats owned by other accounts but shared with the caller.</summary>
        Shared
    }
}
