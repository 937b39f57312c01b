/*
 * Versioned link entity with LinkHistory history. Creating history writes the record id to the
 * history's Id, then calls OnCreateLinkHistory to fill link-specific fields.
 */
namespace Attain.Storage.Contract
{
    public abstract class LinkWithHistory<THistory> : VersionableWithHistory<THistory>
        where THistory : LinkHistory, new()
    {
        protected abstract void OnCreateLinkHistory(THistory history);
        public override int Id { get; set; }
        public override int GetRecordId() => Id;
        protected override void OnCreateHistory(THistory history)
        {
            history.Id = GetRecordId();
            OnCreateLinkHistory(history);
        }
    }
}
