/*
 * Holds two Azure.Core and attribute helpers: a synchronous pipeline policy that writes every
 * outgoing request's method and URI to the console and logs a line when a response has status 429,
 * and a class-level attribute that keeps a required engine-and-mode string.
 */
using System;

namespace Attain.Module.AI.Configuration
{
    /// <summary>
    /// Runs inline on each send and receive of the pipeline it is added to, and only writes to the
    /// console without changing the request or response.
    /// </summary>
    public class RetryObserverPolicy : Azure.Core.Pipeline.HttpPipelineSynchronousPolicy
    {
        public override void OnSendingRequest(Azure.Core.HttpMessage message)
        {
            Console.WriteLine($"[Send] {message.Request.Method} {message.Request.Uri}");
        }

        public override void OnReceivedResponse(Azure.Core.HttpMessage message)
        {
            // Only status 429 produces output, stamped with the UTC time; every other status
            // passes through silently.
            if (message.Response.Status == 429)
            {
                Console.WriteLine($"[429] Rate limit hit at {DateTime.UtcNow}. Retrying...");
            }
        }
    }

    /// <summary>
    /// Marks a class as an export web search handler with custom engine/mode info.
    /// Constructor: Requires a non-empty engine name and mode (e.g., "OpenAI - On").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class WebSearchExportAttribute(string engineNameAndMode) : Attribute, IWebSearchExportMetadata
    {
        /// <summary>
        /// The engine and mode string (read-only).
        /// </summary>
        public string SearchEngineInfo { get; } = string.IsNullOrWhiteSpace(engineNameAndMode) ? throw new ArgumentException($"Search engine name and mode cannot be null or whitespace.", nameof(engineNameAndMode)) : engineNameAndMode;
    }
}
