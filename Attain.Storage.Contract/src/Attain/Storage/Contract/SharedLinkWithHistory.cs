/*
 * Link entities with history, whose record id is their own Id and is copied into each history row.
 */
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Contract;

public abstract class SharedLinkWithHistory<THistory> : SharedLinkWithHistory<THistory, Guid>
    where THistory : SharedLinkHistory<Guid>, new()
{
}

public abstract class SharedLinkWithHistory<THistory, TIdentity> : SharedVersionableWithHistory<THistory, TIdentity>
    where THistory : SharedLinkHistory<TIdentity>, new()
    where TIdentity : struct
{
    /// <summary>
    /// ID of link
    /// </summary>
    public int Id { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(THistory history)
    {
        // Runs inside CreateNewHistory after the common fields are set, then passes control to
        // OnCreateLinkHistory for values specific to the subclass.
        history.Id = GetRecordId();
        OnCreateLinkHistory(history);
    }

    protected abstract void OnCreateLinkHistory(THistory history);
}
