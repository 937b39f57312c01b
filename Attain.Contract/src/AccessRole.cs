namespace Attain.Contract
{
    /// <summary>
    /// User access role contstants.
    /// </summary>
    public sealed class AccessRole
    {
        /// <summary>
        /// Account
        /// </summary>
        public const string Account = "Account";

        /// <summary>
        /// Individual
        /// </summary>
        public const string Individual = "Individual";

        /// <summary>
        /// Administrator
        /// </summary>
        public const string Admin = "Administrator";
    }
}
