using System;

namespace Attain
{
    /// <summary>
    /// The exception class for Attain framework dependency resolution/initalization.
    /// </summary>
    public class AttainDependencyException : AttainException
    {
        /// <summary>
        /// Initializes an instance of AttainDependencyException.
        /// </summary>
        public AttainDependencyException()
        {
        }
        /// <summary>
        /// Initializes an instance of AttainDependencyException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AttainDependencyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes an instance of AttainDependencyException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="inner">An inner exception.</param>
        public AttainDependencyException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
