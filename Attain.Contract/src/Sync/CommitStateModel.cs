/*
 * Reports the result of committing one item: its UID and Id, whether it succeeded, and error text.
 */
namespace Attain.Contract.Sync
{
    public class CommitStateModel
    {
        public int UID { get; set; }
        public int Id { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

    }
}
