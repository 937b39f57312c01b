/*
 * A named date range offered by the filters, such as this month or last fiscal year, with its
 * start and end dates.
 */
using System;

namespace Attain.Contract.Models
{
    public class FilterDateRangeModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
