namespace Attain.Storage.Contract;

public enum ChangeType
{
    /// <summary>
    /// INSERT
    /// </summary>
    I,
    /// <summary>
    /// UPDATE
    /// </summary>
    U,
    /// <summary>
    /// DELETE
    /// </summary>
    D
}
