/*
 * Pairs two peer ids with the id of a manager.
 */
namespace Attain.Contract.Dtos
{
    public class SqlPeerItem
    {
        public int Peer1 { get; set; }
        public int Peer2 { get; set; }
        public int ManagerId { get; set; }
    }
}
