/*
 * Carries an account id, its email and a reset token.
 */
namespace Attain.Contract.Models
{
    public class AccountPasswordResetModel
    {
        public int AccId { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
    }
}
