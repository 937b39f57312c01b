/*
 * An attribute placed at most once on a class, recording an entity type name and the name of the
 * property that holds its id.
 */
using System;
using System.Collections.Concurrent;

namespace Attain.Core.Logging
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class IdentifiableEntryAttribute(string EntityType, string IdProperty) : Attribute
    {
        public string EntityType { get; } = EntityType;
        public string IdProperty { get; } = IdProperty;
    }
}
