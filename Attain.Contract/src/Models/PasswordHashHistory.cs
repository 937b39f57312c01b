/*
 * Records a password value with the time it changed and a version.
 */
namespace Attain.Contract.Models

{

    public class PasswordHashHistory
    {
        public string Password { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Version { get; set; }
    }

}
