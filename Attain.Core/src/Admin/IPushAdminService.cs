/*
 * Declares the push admin contract: an async, cancellable status lookup keyed by a device token
 * string and a test send driven by a request model.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin;

/// <summary>
/// Push-notification admin surface: the push status for a token and an
/// admin-initiated test push.
/// </summary>
public interface IPushAdminService : IAdminService, IServiceWithCache
{
    Task<PushStatusModel> GetStatusAsync(string token, CancellationToken cancellationToken);
    Task<PushTestResultModel> SendTestAsync(PushTestRequestModel request, CancellationToken cancellationToken);
}
