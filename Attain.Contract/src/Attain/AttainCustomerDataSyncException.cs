using System;

namespace Attain
{
    /// <summary>
    /// The exception class for Attain Customer Data Sync.
    /// </summary>
    public class AttainCustomerDataSyncException : AttainException
    {
        /// <summary>
        /// Initializes an instance of AttainCustomerDataSyncException.
        /// </summary>
        public AttainCustomerDataSyncException()
        {
        }
        /// <summary>
        /// Initializes an instance of AttainCustomerDataSyncException.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AttainCustomerDataSyncException(string message)
            : base(message)
        {
        }
    }
}
