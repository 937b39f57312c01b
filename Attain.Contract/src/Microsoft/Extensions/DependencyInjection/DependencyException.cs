using System;

namespace Microsoft.Extensions.DependencyInjection {

    /// <summary>
    /// Exception raised while resolving or initializing dependencies.
    /// </summary>
    public class DependencyException : Exception {

        /// <summary>
        /// Initializes an instance of DependencyException with a formatted message.
        /// </summary>
        /// <param name="fmt">Message format.</param>
        /// <param name="args">Format arguments.</param>
        public DependencyException(string fmt, params object[] args) : base(string.Format(fmt, args)) {
        }

        /// <summary>
        /// Initializes an instance of DependencyException with an inner exception and a formatted message.
        /// </summary>
        /// <param name="innerException">An inner exception.</param>
        /// <param name="fmt">Message format.</param>
        /// <param name="args">Format arguments.</param>
        public DependencyException(Exception innerException, string fmt, params object[] args) : base(string.Format(fmt, args), innerException) {
        }
    }
}
