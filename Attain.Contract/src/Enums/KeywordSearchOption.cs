/*
 * Numbering starts at 1, so a default value of 0 matches no search option.
 */
namespace Attain.Contract.Enums;

public enum KeywordSearchOption
{
    Title = 1,
    Deliverable = 2,
    Indicator = 3,
    DeliverableTarget = 4,
    Owner = 5,
    Note = 6
}
