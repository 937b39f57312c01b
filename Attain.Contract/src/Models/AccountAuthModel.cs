/*
 * Login data for an account: id, name, identity, an optional lockout window and a
 * permanent-lockout flag.
 */
namespace Attain.Contract.Models;

public class AccountAuthModel
{
    public int AccId { get; set; }
    public string AccName { get; set; }
    public string Identity { get; set; }
    public DateTime? LockoutStartTime { get; set; }
    public DateTime? LockoutEndTime { get; set; }
    public bool PermanentLockout { get; set; }
}
