using System;

namespace Attain
{
    /// <summary>
    /// An exception class for exceptions caught and processed in web middlware.
    /// </summary>
    public class MutedAlertException : Exception
    {
        /// <summary>
        /// Initializes an instance of MutedAlertException.
        /// </summary>
        /// <param name="inner">Exception.</param>
        public MutedAlertException(Exception inner)
            : base(inner.Message, inner)
        {
        }
    }
}
