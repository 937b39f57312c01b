/*
 * Captures request details: a correlation id, new for each instance unless it is set, plus the
 * remote host, user agent, host URL and data.
 */
namespace Attain.Contract.Models;

public class RequestContextModel
{
    public Guid CorrelationId { get; set; } = Guid.NewGuid();
    public string? RemoteHostAddress { get; set; }
    public string? RemoteHostUserAgent { get; set; }
    public string? RequestHostUrl { get; set; }
    public string? RequestData { get; set; }
}
