using System;

namespace Attain
{
    /// <summary>
    /// An exception classs for sending failed exceptions. This exception can be debugged and corrected in the code since it occurs when there is a configuration issue. This
    /// exception class is processed differently.
    /// </summary>
    public class SendErrorAlertException : Exception
    {
        /// <summary>
        /// Initializes an instance of SendErrorAlertException.
        /// </summary>
        public SendErrorAlertException()
            : base("Error trying to send an error alert.")
        {
        }
        /// <summary>
        /// Initializes an instance of SendErrorAlertException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public SendErrorAlertException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes an instance of SendErrorAlertException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="inner">An inner exception.</param>
        public SendErrorAlertException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
