/*
 * Versioned entities that can produce a history row. ISaveHistory.NewHistory calls CreateHistory,
 * which the generic subclass implements by creating a THistory and storing GetRecordId through
 * SetRecordId. It then copies the audit fields and Version, and calls OnCreateHistory for
 * type-specific data.
 */
using System;

namespace Attain.Storage.Contract
{
    public abstract class VersionableWithHistory : Versionable, ISaveHistory
    {
        protected abstract History CreateHistory();
        public virtual int GetRecordId() => Id;
        History ISaveHistory.NewHistory() => CreateHistory();
    }

    public abstract class VersionableWithHistory<THistory> : VersionableWithHistory
        where THistory : History, new()
    {
        protected abstract void OnCreateHistory(THistory history);
        protected override History CreateHistory() => CreateNewHistory();
        protected THistory CreateNewHistory()
        {
            // ChangeType, Hidden and HistoryId are not set here and stay at their defaults unless
            // OnCreateHistory sets them.
            THistory history = new THistory();
            history.SetRecordId(GetRecordId());
            history.CreatedAt = this.CreatedAt;
            history.CreatedBy = this.CreatedBy;
            history.ModifiedAt = this.ModifiedAt;
            history.ModifiedBy = this.ModifiedBy;
            history.ProxyId = this.ProxyId;
            history.Version = this.Version;
            OnCreateHistory(history);
            return history;
        }
    }
}
