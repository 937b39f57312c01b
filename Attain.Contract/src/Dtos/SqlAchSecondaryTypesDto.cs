/*
 * Holds a TypeMask and a PriorityMask, which SqlAchSecondariesDto extends with counts.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Dtos
{
	public class SqlAchSecondaryTypesDto
	{
		public TypeMask TypeMask { get; set; }
		public PriorityMask PriorityMask { get; set; }
	}
}
