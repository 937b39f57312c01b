/*
 * Explicit is 0, so a default value reads as an explicit proxy.
 */
namespace Attain.Contract.Enums;

public enum ProxyReason
{
    Explicit = 0,
    Manager = 1,
    License = 2
}
