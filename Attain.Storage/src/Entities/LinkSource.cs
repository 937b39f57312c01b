/*
 * Bit flags for where a link comes from, which can be combined.
 */
using System;

namespace Attain.Storage.Entities;

[Flags]
public enum LinkSource
{
  Unknown = 0, // default
  Explicit = 1 << 0,
  Hierarchy = 1 << 1,
  License = 1 << 2,
  Group = 1 << 3,
  Custom = 1 << 4
}
