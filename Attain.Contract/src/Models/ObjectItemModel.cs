/*
 * An external object linked to an achievement, read from the object's stored data, with the time
 * and the name of whoever last changed it as its creation.
 */
using System;

namespace Attain.Contract.Models
{
    public class ObjectItemModel
    {
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
    }
}
