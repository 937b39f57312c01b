namespace Attain.Module.Communication.Contract;

/// <summary>
/// How a communication setting sends its communications.
/// </summary>
public enum CommunicationType
{
    Immediate = 0,
}
