namespace Attain.Contract.Enums;

/// <summary>
/// The value named where an item has no type of its own.
/// </summary>
public enum EDefaultType
{
    None = 0,
}
