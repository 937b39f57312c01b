/*
 * Id of a created support ticket with a required reply-to string.
 */
namespace Attain.Contract.Models
{
    public class SupportTicketCreatedModel
    {
        public int Id { get; set; }
        public required string ReplyTo { get; set; }
    }
}
