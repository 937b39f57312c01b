namespace Attain.Contract.Models;

/// <summary>
/// Interface for models that track changes and can reset their change detection state.
/// Used to prevent reported changes from being overwritten by returned model data.
/// </summary>
public interface IResetModelChanged
{
    /// <summary>
    /// Resets the changed state of the model, clearing any pending changes that have been
    /// successfully persisted to prevent overwriting reported changes.
    /// </summary>
    void Reset();
}
