namespace Attain.Storage.Contract;

/// <summary>
/// Public identifier save provider, used to aid in versioning.
/// </summary>
public interface ISaveHistory
{
    History NewHistory();
}
