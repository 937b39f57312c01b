namespace Attain.Core.Utility
{
    /// <summary>
    /// Values of the item type's DeliverableOption / IndicatorOption / TargetOption (ints on REFType).
    /// </summary>
    public static class BaseOptions
    {
        public const int OFF = 0;
    }
}
