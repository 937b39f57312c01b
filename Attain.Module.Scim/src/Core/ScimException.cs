/*
 * Exception that carries an HTTP status and an optional SCIM error type alongside the message and
 * inner exception, all fixed at construction.
 */
using System;
using System.Net;

namespace Attain.Module.Scim.Core
{
    public class ScimException : Exception
    {
        public HttpStatusCode Status { get; }
        public string ScimType { get; }

        public ScimException(
            HttpStatusCode status,
            string message,
            string scimType = null,
            Exception innerException = null)
            : base(message, innerException)
        {
            Status = status;
            ScimType = scimType;
        }
    }
}
