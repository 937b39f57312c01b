using System;

namespace Attain
{
    /// <summary>
    /// The base exception class for Attain.
    /// </summary>
    public class AttainException : Exception
    {
        /// <summary>
        /// Initializes an instance of AttainException.
        /// </summary>
        public AttainException()
        {
        }

        /// <summary>
        /// Initializes an instance of AttainException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AttainException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes an instance of AttainException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="inner">An inner exception.</param>
        public AttainException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
