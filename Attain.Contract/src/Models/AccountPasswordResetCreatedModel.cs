/*
 * Pairs a created password reset item with a reply-to address.
 */
namespace Attain.Contract.Models
{
    public class AccountPasswordResetCreatedModel
    {
        public AccountPasswordResetModel Item { get; set; }
        public string ReplyTo { get; set; }
    }
}
