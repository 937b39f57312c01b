/*
 * Lists external authentication types and, as bit flags that combine, link sources; Explicit |
 * Group is 9.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Entities;

public enum AuthType {
    Unknown = 0,
    ADFS = 1,
    OAuth = 2,
    OpenID = 3,
}

[Flags]
public enum LinkSource {
    Unknown = 0,
    Explicit = 1,
    Hierarchy = 2,
    License = 4,
    Group = 8,
    Custom = 16,
}
