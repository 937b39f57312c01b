/*
 * Reports whether the Teams chat subscription stored for an internal chat id is still active. It
 * loads the stored row, fetches the live subscription through the chat API helper, and compares
 * the subscription's expiration time with the current UTC time. A missing row, a missing remote
 * subscription or a ResourceNotFound error gives false, and any other error throws. When the
 * stored expiry or expired flag is out of date, the row is refreshed and saved.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.Messaging.Core.Utility;

public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
{
    [LogBefore("checking if subscription is active for Teams Chat, Id=#'{chatInternalId}'")]
    private async Task<bool> CheckSubscriptionInternalAsync(int chatInternalId, bool deep = false)
    {
        bool result = false;
        // Find the subscription id
        var msgSubscription = await Db.Set<MSGTeamsChatSubscription>().FirstOrDefaultAsync(s => s.TeamsChatId == chatInternalId);

        // If the subscription is not found
        if (msgSubscription is null)
        {
            // Return false
            return result;
        }

        // Get the subscription details
        dynamic subscription = await _teamsChatApiHelper.GetSubscriptionAsync(msgSubscription.SubscriptionId);

        // If no subscription found
        if (subscription == null)
        {
            // Return false
            return result;
        }
        // If an error occurs
        else if (subscription.error != null)
        {
            try
            {
                // Check if the reason is 'not found'
                dynamic error = subscription.error;
                // The error may arrive as a JSON string, which is parsed only to look for the
                // not-found code; any parse or member-access failure is swallowed, so the generic
                // exception below is thrown instead.
                if (error is string)
                {
                    dynamic errorObj = JsonConvert.DeserializeObject((string)error);
                    if (errorObj.error.code == "ResourceNotFound")
                    {
                        return false;
                    }
                }
            }
            catch { }
            throw new AttainException($"Error retrieving Teams Chat subscription: {subscription.error}");
        }
        // Check if subscription is active
        var expireDate = DateTime.Parse(subscription.expirationDateTime.ToString());
        // Only a current time strictly later than the expiry counts as expired, so an exactly
        // equal time still counts as active.
        bool expired = DateTime.UtcNow > expireDate;
        result = !expired;

        // Update the subscription states
        bool update = false;
        // The row is saved only when the expiry or the expired flag changes, so rechecking an
        // unchanged subscription causes no database write.
        if (msgSubscription.ExpireDate != expireDate)
        {
            msgSubscription.ExpireDate = expireDate;
            update = true;
        }
        if (msgSubscription.Expired != expired)
        {
            msgSubscription.Expired = expired;
            update = true;
        }

        if (update)
        {
            // Update the subscription details
            msgSubscription.ClientState = subscription.clientState;
            msgSubscription.Data = JsonConvert.SerializeObject(subscription);

            // Save all changes
            Db.Set<MSGTeamsChatSubscription>().Update(msgSubscription);
            await Db.SaveChangesAsync();
        }

        return result;
    }
    /// <summary>
    /// Public entry point that returns the internal check's result for the given chat id.
    /// </summary>
    public async Task<bool> CheckSubscriptionAsync(int id) => await CheckSubscriptionInternalAsync(id, true);
}
