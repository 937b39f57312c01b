namespace Attain.Core.Utility
{
    /// <summary>
    /// The document store could not save or fetch a document. The message is meant for the user
    /// (see <see cref="DocumentStoreUtilityService"/>); the transport failure, when there was one,
    /// is the inner exception.
    /// </summary>
    public class DocumentStoreException : AttainException
    {
        public DocumentStoreException(string message)
            : base(message)
        {
        }

        public DocumentStoreException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
