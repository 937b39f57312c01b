/*
 * A plain entity that pairs two CORAch rows with a Direction, a Degree and a Path string. It has
 * no history type and no snapshot hook, unlike the link types beside it.
 */
using Attain.Contract.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {
	public class CORAchToAchInheritance {
		public int Id { get; set; }
		[ForeignKey("Ach1")]
		public int Ach1Id { get; set; }
		public virtual CORAch Ach1 { get; set; }
		[ForeignKey("Ach2")]
		public int Ach2Id { get; set; }
		public virtual CORAch Ach2 { get; set; }
		public Direction Direction { get; set; }
		public int Degree { get; set; }
		public string Path { get; set; }
	}
}
