 /*
  * Sign-in configuration: a nested password policy (complexity flag, minimum length, special
  * characters held in one string), welcome paragraphs and a support email.
  */
 namespace Attain.Contract.Models
{
    public class SignInConfigModel
    {
        public PasswordPolicyModel PasswordPolicy { get; set; }
        public string[] WelcomeParagraphs { get; set; }
        public string SupportEmail { get; set; }
    }
    public class PasswordPolicyModel
    {
        public bool EnforceComplexity { get; set; }
        public int MinLength { get; set; }
        public string SpecialCharacters { get; set; }
    }
}
