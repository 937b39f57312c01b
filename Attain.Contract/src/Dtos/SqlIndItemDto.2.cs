/*
 * Describes one individual row with its status, type, account link and primary manager, plus the
 * manager count and last change time.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Contract.Dtos
{
    public class SqlIndItemDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public int StatusId { get; set; }
        public string? StatusColor { get; set; } = null;
        public string? StatusTitle { get; set; } = null;
        public bool StatusOpen { get; set; }
        public int TypeId { get; set; }
        public string? TypeTitle { get; set; }
        public bool? AccountActive { get; set; } = null;
        public int? AccountId { get; set; }
        public int? ManagerId { get; set; }
        public string? ManagerTitle { get; set; }
        /// <summary>
        /// Marked NotMapped, so mappers that honor the attribute skip it and it stays null until
        /// the caller sets it.
        /// </summary>
        [NotMapped]
        public bool? ManagerActive { get; set; }
        public int ManagerCount { get; set; }
        public DateTime ModifiedAt { get; set; }
    }
}
