/*
 * Indicator parsed from an import row: a title and an optional due date.
 */
using System;

namespace Attain.Contract.Models
{
    public class EtlIndicatorItemModel
    {
        public string Title { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
