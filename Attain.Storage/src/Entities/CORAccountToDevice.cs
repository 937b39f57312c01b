/*
 * Join entity linking a CORAccount to a SYSDevice. OnCreateLinkHistory saves the device and
 * account ids into CORAccountToDeviceHistory.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class CORAccountToDevice : LinkWithHistory<CORAccountToDeviceHistory>
{
    /// <summary>
    /// The string names must match the navigation properties Device and Account. A rename is not
    /// caught at compile time the way it would be with nameof.
    /// </summary>
    [ForeignKey("Device")]
    public int DeviceId { get; set; }

    [ForeignKey("Account")]
    public int AccountId { get; set; }

    public virtual SYSDevice Device { get; set; }
    public virtual CORAccount Account { get; set; }

    protected override void OnCreateLinkHistory(CORAccountToDeviceHistory history)
    {
        history.DeviceId = DeviceId;
        history.AccountId = AccountId;
    }
}

public class CORAccountToDeviceHistory : LinkHistory
{
    public int DeviceId { get; set; }
    public int AccountId { get; set; }
}
