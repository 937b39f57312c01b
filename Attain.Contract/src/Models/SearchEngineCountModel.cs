/*
 * Holds search hit counts per kind.
 */
namespace Attain.Contract.Models
{
    public class SearchEngineCountModel
    {
        public int Ach { get; set; }
        public int Ind { get; set; }
        public int Org { get; set; }
        public int Not { get; set; }

        /// <summary>
        /// Sums the four counts on every read; for example, 2, 3, 0 and 1 give 6.
        /// </summary>
        public int All => Ach + Ind + Org + Not;
    }
}
