/*
 * Codes fall into bands: 1–18 are validation errors, 50–55 are field mismatches such as
 * ManagerDifferent, and 100 is Internal. Every value is explicit, so inserting a member does not
 * renumber the others, and a new code can go into the gap that matches its kind.
 */
namespace Attain.Contract.Enums;

public enum EtlErrorType
{
    Unknown = 0,
    InternalIdInvalid = 1,
    InternalIdDuplicate = 2,
    IndividualHasActiveAchievements = 3,
    IndividualHasActiveDirectReports = 4,
    EmailInvalid = 5,
    EmailDuplicate = 6,
    LoginInvalid = 7,
    LoginDuplicate = 8,
    ManagerDoesNotExist = 9,
    ManagerInactive = 10,
    SelfManager = 11,
    NoIndividual = 12,
    UnauthorizedHierarchy = 13,
    UnauthorizedEmail = 14,
    ManagerUnauthorized = 15,
    NoManagerToMoveAchievements = 16,
    EmptyName = 17,
    AccountDoesNotExistInFeed = 18,

    FirstNameDifferent = 50,
    LastNameDifferent = 51,
    EmailDifferent = 52,
    LoginDifferent = 53,
    ManagerDifferent = 54,
    ManagerOverriddenManually = 55,

    Internal = 100,
    ScimRequestError = 101
}
