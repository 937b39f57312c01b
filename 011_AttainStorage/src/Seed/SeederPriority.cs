namespace Attain.Storage.Seed
{
    /// <summary>
    /// Named seeding priorities for <see cref="Attain.Storage.Contract.AttainDbSeederPriorityAttribute"/>
    /// (lower priority = earlier).
    /// </summary>
    public static class SeederPriority
    {
        /// <summary>
        /// Reference data such as the settings, seeded before the subjects (30) and the roles.
        /// </summary>
        public const int P20ReferenceData = 20;
    }
}
