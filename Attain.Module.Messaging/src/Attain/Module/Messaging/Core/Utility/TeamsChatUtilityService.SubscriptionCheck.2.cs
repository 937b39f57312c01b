/*
 * Looks up the stored subscription row for a chat, fetches the live subscription through the API
 * helper, and turns the reply into an active flag. The public method only forwards to the private
 * one, which writes to Db in the same call, and only when the expiry date or expired flag differs
 * from the stored row.
 */
using Attain.Core.Contract;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Attain.Module.Messaging.Core.Utility
{
    public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
    {
        [Aspects.LogBefore("checking if subscription is active for Teams Chat, Id=#'{chatInternalId}'")]
        private async Task<bool> CheckSubscriptionInternalAsync(int chatInternalId, bool deep = false)
        {
            var result = false;

            // Without a stored row there is no subscription id to query, so the result stays
            // false.
            var msgSubscription = await Db.Set<MSGTeamsChatSubscription>().FirstOrDefaultAsync(s => s.TeamsChatId == chatInternalId);

            if (msgSubscription is null)
                return result;

            var subscription = await _teamsChatApiHelper.GetSubscriptionAsync(msgSubscription.SubscriptionId);

            if (subscription is null)
                return result;
            else if (subscription.error != null)
            {
                try
                {
                    // Only a string error is parsed as JSON; a parse failure, a different code or
                    // a non-string error all fall through to the throw.
                    if (subscription.error is string)
                    {
                        dynamic error = JsonConvert.DeserializeObject((string)subscription.error);

                        if (error.error.code == "ResourceNotFound")
                            return false;
                    }
                }
                catch { }

                throw new AttainException($"Error retrieving Teams Chat subscription: {subscription.error}");
            }
            else
            {
                var subscriptionExpirationDate = DateTime.Parse(subscription.expirationDateTime.ToString());

                // For example, an expiry one hour before UtcNow gives expired true and a result of
                // false.
                bool expired = DateTime.UtcNow > subscriptionExpirationDate;

                result = !expired;

                var update = false;

                if (msgSubscription.ExpireDate != subscriptionExpirationDate)
                {
                    msgSubscription.ExpireDate = subscriptionExpirationDate;
                    update = true;
                }

                if (msgSubscription.Expired != expired)
                {
                    msgSubscription.Expired = expired;
                    update = true;
                }

                // ClientState and Data are refreshed only alongside an expiry change, so a
                // client-state change alone is not saved.
                if (update)
                {
                    msgSubscription.ClientState = subscription.clientState;
                    msgSubscription.Data = JsonConvert.SerializeObject(subscription);
                    Db.Set<MSGTeamsChatSubscription>().Update(msgSubscription);
                    await Db.SaveChangesAsync();
                }
            }

            return result;
        }

        public async Task<bool> CheckSubscriptionAsync(int id) =>
            await CheckSubscriptionInternalAsync(id, true);
    }
}
