/*
 * Classifies a raw Graph chat notification as Message, Participant, TopicChange or Unknown, and
 * writes display names into that same JSON along the way. For a chat message it resolves the
 * sender. For a members-added event it resolves each added member. A name comes first from stored
 * MSGTeamsChatParticipant rows, and from _apiHelper.GetUserAsync when no stored name exists. The
 * caller keeps the modified JObject, so both the returned category and the enriched payload are
 * results. Any exception inside the processing is logged, and the category falls back to Unknown.
 */
using Attain.Contract.Logging;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Messaging.Core
{
    [Export(DependencyScope.Scoped)]
    public class TeamsChatMessageProcessor
    {
        private readonly ILog _log;
        private readonly Lazy<MessagingDbContext> _lazyDb;
        private readonly TeamsChatApiHelper _apiHelper;
        public TeamsChatMessageProcessor(
            ILog log,
            Lazy<MessagingDbContext> lazyDb,
            TeamsChatApiHelper apiHelper
            )
        {
            _log = log;
            _lazyDb = lazyDb;
            _apiHelper = apiHelper;
        }
        /// <summary>
        /// Resolved on first use, so notifications that need no name lookup never create the
        /// database context.
        /// </summary>
        protected MessagingDbContext Db => _lazyDb.Value;
        public async Task<TeamsChatMessageCategory> ProcessMessageAsync(JObject rawMessage)
        {
            // Checked outside the try, so a null argument reaches the caller as an exception
            // instead of being swallowed into Unknown.
            if(rawMessage == null)
            {
                throw new ArgumentNullException(nameof(rawMessage));
            }
            try
            {
                if (rawMessage.ContainsKey("messageType"))
                {
                    var type = rawMessage["messageType"];
                    // A "message" type decides the category by itself; any other messageType is
                    // classified only through eventDetail.
                    if ((string)type == "message")
                    {
                        var from = rawMessage["from"];
                        if (from.HasValues)
                        {
                            JToken user = from["user"];
                            if (user.HasValues)
                            {
                                string userId = (string)user["id"];
                                // Takes the first stored row for this user across all chats, with
                                // no ordering; null or empty means no usable stored name.
                                string displayName = await Db.Set<MSGTeamsChatParticipant>()
                                    .Where(p => p.UserId == userId)
                                    .Select(p => p.DisplayName)
                                    .FirstOrDefaultAsync(CancellationToken.None);
                                if(string.IsNullOrEmpty(displayName))
                                {
                                    // The "as JObject" cast yields null for a non-object result,
                                    // which leaves the name unresolved rather than failing.
                                    var info = await _apiHelper.GetUserAsync(userId) as JObject;
                                    if(info != null)
                                    {
                                        displayName = info.GetValue("displayName")?.ToString();
                                    }
                                }
                                // Only a non-empty name is written, so a displayName already in
                                // the payload stays when neither source finds one.
                                if(!string.IsNullOrEmpty(displayName))
                                {
                                    user["displayName"] = displayName;
                                }
                            }
                        }
                        // Returned even when from or user carries no values, because the category
                        // depends only on messageType.
                        return TeamsChatMessageCategory.Message;
                    }
                    else if (rawMessage.ContainsKey("eventDetail"))
                    {
                        var detail = rawMessage["eventDetail"];
                        if (detail.HasValues)
                        {
                            string type2 = (string)detail["@odata.type"];
                            if (type2 == "#microsoft.graph.membersAddedEventMessageDetail")
                            {
                                var members = detail["members"];
                                // Each member token holds the id directly, unlike the message
                                // branch where it sits under from.user.
                                foreach (var user in members)
                                {
                                    string userId = (string)user["id"];
                                    string displayName = await Db.Set<MSGTeamsChatParticipant>()
                                        .Where(p => p.UserId == userId)
                                        .Select(p => p.DisplayName)
                                        .FirstOrDefaultAsync(CancellationToken.None);
                                    if (string.IsNullOrEmpty(displayName))
                                    {
                                        var info = await _apiHelper.GetUserAsync(userId) as JObject;
                                        if (info != null)
                                        {
                                            displayName = info.GetValue("displayName")?.ToString();
                                        }
                                    }
                                    if(!string.IsNullOrEmpty(displayName))
                                    {
                                        user["displayName"] = displayName;
                                    }
                                }
                                return TeamsChatMessageCategory.Participant;
                            }
                            else if (type2 == "#microsoft.graph.membersDeletedEventMessageDetail")
                            {
                                // Removed members get no name lookup; only the category is
                                // reported.
                                return TeamsChatMessageCategory.Participant;
                            }
                            else if (type2 == "#microsoft.graph.chatRenamedEventMessageDetail")
                            {
                                return TeamsChatMessageCategory.TopicChange;
                            }
                        }
                    }
                }
                // Reached for a missing messageType, an eventDetail without values, or an
                // unrecognised @odata.type.
                return TeamsChatMessageCategory.Unknown;
            }
            catch(Exception e)
            {
                // Logged and not rethrown, so a failed lookup or malformed field makes the whole
                // notification Unknown.
                _log.Error(e, "Error trying to process raw Graph API subscription message: {Message}", e.Message);
                return TeamsChatMessageCategory.Unknown; ;
            }
        }
    }
}
