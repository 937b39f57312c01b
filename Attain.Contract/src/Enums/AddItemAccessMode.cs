namespace Attain.Contract.Enums;

/// <summary>
/// Describes how a "+ Add" button affords the View.
/// Determines whether to show the button without a feature flag gate.
/// </summary>
public enum AddItemAccessMode
{
    /// <summary>Not accessible — hide the "+ Add" button entirely.</summary>
    None = 0,

    /// <summary>No required flag; single item — simple add, open editor immediately.</summary>
    Single = 1,

    /// <summary>No required flag; choice-based — show the choice dialog.</summary>
    Multiple = 2,

    /// <summary>Required flag; single item — auto-populate hidden fields, open editor.</summary>
    SingleRequired = 3,

    /// <summary>Required flag; choice-based — show choice dialog, hidden fields auto-populated.</summary>
    MultipleRequired = 4
}
