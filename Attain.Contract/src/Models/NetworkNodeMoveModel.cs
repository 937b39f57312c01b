/*
 * Moves an existing node, given by id, to new X and Y coordinates.
 */
namespace Attain.Contract.Models

{

    public class NetworkNodeMoveModel
    {
        public int Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

}
