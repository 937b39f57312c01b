/*
 * There is one category, Individuals, at 1; the value 0 has no name.
 */
namespace Attain.Contract.Enums;

// Individuals is used until a new TransformCategory is needed.
public enum TransformCategory
{
    Individuals = 1
}
