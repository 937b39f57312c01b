/*
 * Lets a versioned entity produce a history row that records its current audit fields and version.
 */
namespace Attain.Storage.Contract;

public abstract class SharedVersionableWithHistory<THistory> : SharedVersionableWithHistory<THistory, Guid>, ISharedVersionableWithHistory, ISaveSharedHistory
    where THistory : SharedHistory<Guid>, new()
{
}

public abstract class SharedVersionableWithHistory<THistory, TIdentity> : SharedVersionable<TIdentity>, ISharedVersionableWithHistory<TIdentity>
    where THistory : SharedHistory<TIdentity>, new()
    where TIdentity : struct
{
    /// <summary>
    /// The interface call goes through the virtual CreateHistory, so subclasses can replace how the
    /// history row is built.
    /// </summary>
    SharedHistory<TIdentity> ISaveSharedHistory<TIdentity>.NewHistory() => CreateHistory();

    protected virtual SharedHistory<TIdentity> CreateHistory() => CreateNewHistory();

    /// <summary>
    /// Construct and return history instance from current values.
    /// </summary>
    protected THistory CreateNewHistory()
    {
        var history = new THistory
        {
            CreatedAt = CreatedAt,
            CreatedBy = CreatedBy,
            ModifiedAt = ModifiedAt,
            ModifiedBy = ModifiedBy,
            ProxyId = ProxyId,
            Version = Version
        };

        // The record id is set before OnCreateHistory, so the hook sees a filled history and can
        // still overwrite any copied value; ChangeType, Hidden and HistoryId are not assigned
        // here.
        history.SetRecordId(GetRecordId());

        OnCreateHistory(history);

        return history;
    }

    public abstract int GetRecordId();

    protected abstract void OnCreateHistory(THistory history);
}
