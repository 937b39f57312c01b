/*
 * The kinds of review field that the code tells apart: a list of reusable values, a star rating
 * and a note.
 */
namespace Attain.Contract.Enums;

public enum ReviewFieldType
{
    List = 1,
    StarRating = 2,
    Note = 3,
}
