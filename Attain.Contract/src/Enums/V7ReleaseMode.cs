namespace Attain.Contract.Enums;

/// <summary>
/// Controls which types of V7 release can be advanced by a superuser.
/// </summary>
public enum V7ReleaseMode
{
    /// <summary>Advance Release RCs to production. Default.</summary>
    Production = 0,

    /// <summary>Advance eligible Release RCs to Alpha.</summary>
    Alpha = 1,

    /// <summary>Advance eligible Release RCs to Beta.</summary>
    Beta = 2
}
