/*
 * Carries a type mask and a priority mask, both as enum values.
 */
namespace Attain.Contract.Dtos
{
    public class SqlAchSecondaryTypesDto
    {
        public Enums.TypeMask TypeMask { get; set; }
        public Enums.PriorityMask PriorityMask { get; set; }
    }
}
