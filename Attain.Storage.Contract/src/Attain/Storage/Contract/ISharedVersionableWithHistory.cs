namespace Attain.Storage.Contract;

/// <summary>
/// A shared versionable entity (audited by <see cref="Guid"/> identities) that saves a history row on each change.
/// </summary>
public interface ISharedVersionableWithHistory : ISharedVersionableWithHistory<Guid>
{
}

/// <summary>
/// A shared versionable entity that saves a history row on each change (see <see cref="ISaveSharedHistory{TIdentity}"/>).
/// </summary>
public interface ISharedVersionableWithHistory<TIdentity> : ISaveSharedHistory<TIdentity> where TIdentity : struct
{
    int GetRecordId();
}
