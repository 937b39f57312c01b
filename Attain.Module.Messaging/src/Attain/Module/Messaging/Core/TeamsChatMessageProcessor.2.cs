/*
 * Sorts a raw Graph chat notification into Message, Event, Ignored or Unknown, and writes display
 * names into the same JObject along the way, so the caller gets both a category and an enriched
 * payload. A chat message gets its sender's name, and a members-added event gets a name for each
 * added member. A name comes from a stored MSGTeamsChatParticipant row for the user id, or from
 * _apiHelper.GetUserAsync when that row has none. Any failure inside the processing is logged and
 * yields Unknown.
 */
using Attain.Contract.Logging;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core;

[Export(DependencyScope.Scoped)]
public class TeamsChatMessageProcessor
{
    private readonly ILog _log;
    /// <summary>
    /// Resolved on first use of Db, so notifications that need no name lookup never create the
    /// context.
    /// </summary>
    private readonly Lazy<MessagingDbContext> _lazyDb;

    private readonly TeamsChatApiHelper _apiHelper;

    protected MessagingDbContext Db => _lazyDb.Value;

    public TeamsChatMessageProcessor(ILog log, Lazy<MessagingDbContext> lazyDb, TeamsChatApiHelper apiHelper)
    {
        _log = log;
        _lazyDb = lazyDb;

        _apiHelper = apiHelper;
    }

    public async Task<TeamsChatMessageCategory> ProcessMessageAsync(JObject rawMessage)
    {
        // Checked outside the try, so a null argument reaches the caller instead of becoming
        // Unknown.
        if (rawMessage is null) throw new ArgumentNullException(nameof(rawMessage));

        try
        {
            if (rawMessage.ContainsKey("messageType"))
            {
                // this is a chat message, return the message
                if ((string)rawMessage["messageType"]! == "message")
                {
                    var from = rawMessage["from"];

                    // A missing from or user key gives a null token here, and the dereference
                    // throws, ending in Unknown; a JSON null value just has no values and still
                    // yields Message.
                    if (from!.HasValues)
                    {
                        var user = from["user"];

                        if (user!.HasValues)
                        {
                            var memberId = (string)user["id"]!;
                        
                            // Takes any stored row for this user across all chats, with no
                            // ordering.
                            var displayName = await Db
                                .Set<MSGTeamsChatParticipant>()
                                .Where(p => p.UserId == memberId)
                                .Select(p => p.DisplayName)
                                .FirstOrDefaultAsync();

                            if (string.IsNullOrEmpty(displayName))
                            {
                                // A null or non-object API result leaves the name unresolved.
                                if (await _apiHelper.GetUserAsync(memberId) is JObject userObj)
                                {
                                    displayName = userObj.GetValue("displayName")?.ToString();
                                }
                            }

                            // Only a non-empty name is written, so an existing displayName stays
                            // when neither source finds one.
                            if (!string.IsNullOrEmpty(displayName))
                                user["displayName"] = displayName;                            
                        }

                    }

                    return TeamsChatMessageCategory.Message;
                }

                // this is an event, process the rawMessage to set any user values
                if (rawMessage.ContainsKey("eventDetail"))
                {
                    var eventDetail = rawMessage["eventDetail"];

                    if (eventDetail!.HasValues)
                    {
                        // set user displayName for any newly added members
                        var odataType = (string)eventDetail["@odata.type"]!;

                        if (odataType == "#microsoft.graph.membersAddedEventMessageDetail")
                        {
                            // Each member holds its id directly. If a lookup throws midway, the
                            // earlier members keep their written names while the result becomes
                            // Unknown.
                            foreach (var user in (JArray)eventDetail["members"]!)
                            {
                                var memberId = (string)user["id"]!;

                                var displayName = await Db
                                    .Set<MSGTeamsChatParticipant>()
                                    .Where(p => p.UserId == memberId)
                                    .Select(p => p.DisplayName)
                                    .FirstOrDefaultAsync();

                                if (string.IsNullOrEmpty(displayName))
                                {
                                    if (await _apiHelper.GetUserAsync(memberId) is JObject userObj)
                                    {
                                        displayName = userObj.GetValue("displayName")?.ToString();
                                    }
                                }
                            
                                if (!string.IsNullOrEmpty(displayName))
                                    user["displayName"] = displayName;                            
                            }

                            return TeamsChatMessageCategory.Event;
                        }

                        // Removed members get no name lookup.
                        if (odataType == "#microsoft.graph.membersDeletedEventMessageDetail")
                        {
                            return TeamsChatMessageCategory.Event;
                        }

                        if (odataType == "#microsoft.graph.chatRenamedEventMessageDetail")
                        {
                            return TeamsChatMessageCategory.Ignored;
                        }
                    }
                }
            }
                    
            // We cannot process this message
            return TeamsChatMessageCategory.Unknown;
        }
        catch (Exception e)
        {
            _log.Error(e, "Error trying to process raw Graph API subscription message: {Message}", e.Message);

            return TeamsChatMessageCategory.Unknown;
        }
    }
}
