/*
 * Marks a seeder class with an integer priority; it can be applied once per class and is not
 * inherited by subclasses.
 */
using System;

namespace Attain.Storage.Contract
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class AttainDbSeederPriorityAttribute : Attribute
    {
        public int Priority { get; }
        public AttainDbSeederPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }
}
