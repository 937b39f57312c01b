/*
 * Pipeline policy that writes each outgoing request's method and URI to the console, and logs a
 * timestamped line when a response is rate-limited.
 */
using System;
using Azure.Core.Pipeline;
using Azure.Core;

namespace Attain.Module.AI.Configuration
{
    public class RetryObserverPolicy : HttpPipelineSynchronousPolicy
    {
        public override void OnSendingRequest(HttpMessage message)
        {
            Console.WriteLine($"[Send] {message.Request.Method} {message.Request.Uri}");
        }

        public override void OnReceivedResponse(HttpMessage message)
        {
            // Only HTTP 429 (Too Many Requests) is logged; every other response passes through
            // silently.
            if (message.Response.Status == 429)
            {
                Console.WriteLine($"[429] Rate limit hit at {DateTime.UtcNow}. Retrying...");
            }
        }
    }
}
