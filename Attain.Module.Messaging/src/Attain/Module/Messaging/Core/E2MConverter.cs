/*
 * Turns a dynamic chat message object into a TeamsChatMessageModel and attaches the sender as a
 * participant when the message has a from.user.
 */
using Attain.Contract.Models.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;

using System.Linq;
using Attain.Module.Messaging.Storage;


namespace Attain.Module.Messaging.Core
{
    [Export(DependencyScope.SingleInstance)]
    public class E2MConverter
    {
        private readonly MessagingDbContext _db;
        public E2MConverter(MessagingDbContext db)
        {
            _db = db;
        }
        /// <summary>
        /// Members are resolved at run time: createdDateTime must exist and be parseable by
        /// DateTime.Parse or the call throws, while a missing body, content or id becomes an empty
        /// string.
        /// </summary>
        public static TeamsChatMessageModel ChatToModel(dynamic msg)
        {
            var user = msg.from != null ? msg.from.user : null;
            // Id and TeamsChatId are set to -1 rather than to stored keys; Content is the whole
            // body text, Preview only its content member, and Data the whole message.
            var data = new TeamsChatMessageModel()
            {
                Id = -1,
                CreatedAt = DateTime.Parse(msg.createdDateTime.ToString()),
                Content = msg.body?.ToString() ?? string.Empty,
                Data = msg.ToString(),
                Preview = msg.body?.content?.ToString() ?? string.Empty,
                TeamsChatId = -1,
                TeamsMessageId = msg.id?.ToString() ?? string.Empty

            };
            if (user != null)
            {
                // The raw user object is serialized into Data beside its display name, id and
                // tenant id.
                var participant = new TeamsChatParticipantModel()
                {
                    DisplayName = user?.displayName?.ToString() ?? string.Empty,
                    UserId = user?.id?.ToString() ?? string.Empty,
                    Data = JsonConvert.SerializeObject(user),
                    TenantId = user?.tenantId?.ToString() ?? string.Empty
                };
                data.Participant = participant;
            }
            else
            {
                data.Participant = null;
            }
           
            return data;
        }
    }
}
