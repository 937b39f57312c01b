namespace Attain.Storage.Seed
{
    /// <summary>
    /// Internal references of the item kinds the seed data names with nameof: the Achievement subject
    /// ("ach") and the Professional Development type ("pdv").
    /// </summary>
    public enum AttainType
    {
        ach,
        pdv
    }
}
