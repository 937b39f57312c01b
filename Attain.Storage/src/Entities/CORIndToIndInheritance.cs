/*
 * Stores a relation from Ind1 to Ind2 with a Direction, a Degree and a Path string. It has no
 * history base class, so changes to it are not versioned.
 */
using Attain.Contract.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class CORIndToIndInheritance
    {
        public int Id { get; set; }
        [ForeignKey("Ind1")]
        public int Ind1Id { get; set; }
        public virtual CORInd Ind1 { get; set; }
        [ForeignKey("Ind2")]
        public int Ind2Id { get; set; }
        public virtual CORInd Ind2 { get; set; }
        public Direction Direction { get; set; }
        public int Degree { get; set; }
        public string Path { get; set; }
    }
}
