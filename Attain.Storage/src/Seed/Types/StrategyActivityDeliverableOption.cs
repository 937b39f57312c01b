namespace Attain.Storage.Seed.Types
{
    /// <summary>
    /// Values of REFType.DeliverableOption (the type settings accept 0, 1 and 2; 0 is off).
    /// </summary>
    public static class StrategyActivityDeliverableOption
    {
        public const int Optional = 1;
    }
}
