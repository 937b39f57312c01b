/*
 * Numbering starts at 1, so a default value of 0 matches no mode.
 */
namespace Attain.Contract.Enums;

public enum ProxyReportsMode
{
    DontInclude = 1,
    Include = 2,
    Auto = 3,
}
