/*
 * History row that keeps its source record id in Id, set through SetRecordId.
 */
namespace Attain.Storage.Contract
{
    public abstract class LinkHistory : History
    {
        public int Id { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
