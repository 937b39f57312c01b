using System;

namespace Attain
{
    /// <summary>
    /// The exception class for Attain.
    /// </summary>
    public class AttainSignInException : AttainException
    {
        /// <summary>
        /// Initializes an instance of AttainSignInException.
        /// </summary>
        public AttainSignInException()
        {
        }

        /// <summary>
        /// Initializes an instance of AttainSignInException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AttainSignInException(string message)
            : base(message)
        {
        }
    }
}
