namespace Attain.Contract.Enums;

/// <summary>
/// The operation an integration action (ITGAction.Action) performs on its target, as the hub's
/// action target handlers read it: 1 creates the target, 2 updates it.
/// </summary>
public static class ActionOperand
{
    /// <summary>Creates a target entity from the action's defined values (e.g. a note).</summary>
    public const int Defined = 1;

    /// <summary>Updates the target entity with the action's values (e.g. an achievement's status).</summary>
    public const int Simple = 2;
}
