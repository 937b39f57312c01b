/*
 * Minimal item with an id, a title and an active flag.
 */
using System;

namespace Attain.Contract.Models
{


    public class DepItemModel
    {
        public int Id { get; set; }
        public String Title { get; set; }
        public Boolean Active { get; set; }
    }
    
}
