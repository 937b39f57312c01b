namespace Attain.Storage.Contract;

public interface ISaveSharedHistory : ISaveSharedHistory<Guid>
{
}

/// <summary>
/// Public identifier save provider, used to aid in versioning.
/// </summary>
public interface ISaveSharedHistory<TIdentity> where TIdentity : struct
{
    SharedHistory<TIdentity> NewHistory();
}
