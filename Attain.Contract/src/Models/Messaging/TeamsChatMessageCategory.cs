/*
 * No explicit values, so Other is 0, which makes it the default, and Messages is 3.
 */
namespace Attain.Contract.Models.Messaging;

/// <summary>
/// Category classification for Teams chat messages.
/// </summary>
public enum TeamsChatMessageCategory
{
    Other,
    Chats,
    Participants,
    Messages,

    // Names the message processor of the Messaging module classifies with.
    Message = Messages,
    Participant = Participants,
    TopicChange = Chats,
    Unknown = Other,
    None = Other,
    Chat = Chats,
}
