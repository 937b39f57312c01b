using System;

namespace Attain
{
    /// <summary>
    /// Alert Test Exception
    /// </summary>
    public class AlertTestException : Exception
    {
        /// <summary>
        /// Initializes an instance of AlertTestException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AlertTestException(string message)
            : base(message)
        {
        }
    }
}
