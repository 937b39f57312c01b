/*
 * Holds a password change request: the old, new and confirmation values, plus email, guid,
 * identity token and a use-email flag.
 */
namespace Attain.Contract.Models
{
    public class AccountNewPasswordModel: IModelWithPassword
    {
        public string Email { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public string Guid { get; set; }
        public bool UseEmail { get; set; }
        public string IdentityToken { get; set; }

        /// <summary>
        /// IModelWithPassword sees only NewPassword, so any check made through that interface
        /// applies to the new value.
        /// </summary>
        string IModelWithPassword.Password => this.NewPassword;

        string IModelWithPassword.PropertyName => nameof(this.NewPassword);
    }
}
