/*
 * Each inheritance source has its own bit, so Organization|Achievement is 5.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum InheritanceType : int
{
    None = 0,
    Organization = 1,
    Individual = 2,
    Achievement = 4
}
