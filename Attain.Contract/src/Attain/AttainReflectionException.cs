using System;

namespace Attain
{
    /// <summary>
    /// The exception class for Attain framework reflection.
    /// </summary>
    public class AttainReflectionException : AttainException
    {
        /// <summary>
        /// Initializes an instance of AttainReflectionException.
        /// </summary>
        public AttainReflectionException()
        {
        }
        /// <summary>
        /// Initializes an instance of AttainReflectionException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AttainReflectionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes an instance of AttainReflectionException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="inner">An inner exception.</param>
        public AttainReflectionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
