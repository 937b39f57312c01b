/*
 * Describes a support ticket: its text, its status as both a string and a status model, its
 * category and platform, the submit time, an application log and its creator.
 */
using System;

namespace Attain.Contract.Models
{
    public class SupportTicketItemModel
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public string Status { get; set; }

        public StaItemModel StatusData { get; set; }

        public SupportCategoryModel Category { get; set; }

        public string Platform { get; set; }

        public DateTime SubmitDate { get; set; }

        public string ApplicationLog { get; set; }
        public string CreatedBy { get; set; }
    }
}
