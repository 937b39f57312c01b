/*
 * One bit per achievement type, so Outcome|Task is 3; Tactic at 2048 is bit 11, and the next bit
 * free is 4096.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum TypeMask
{
    None            = 0,
    Outcome         = 1,
    Task            = 2,
    Event           = 4,
    HoshinOutcome   = 8,
    Strategic       = 16,
    RolePerformance = 32,
    ProfessionalDevelopment = 64,
    StrategicGoal = 128,
    Objective = 256,
    Strategy = 512,
    Canvas = 1024,
    Tactic = 2048,
}
