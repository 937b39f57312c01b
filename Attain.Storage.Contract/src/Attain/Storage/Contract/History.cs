/*
 * Base for audit history rows. Each row holds its own HistoryId, a copy of the source record's
 * audit fields and version, the kind of change, and a Hidden flag. Subclasses implement
 * SetRecordId to store the source record's id in whatever property they map, so history can be
 * created without knowing that property.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Contract
{
    public abstract class History
    {
        public int HistoryId { get; set; }
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
        [Display(Name = "Created At")]
        public DateTime CreatedAt { get; set; }
        public int CreatedBy { get; set; }
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
        [Display(Name = "Modified At")]
        public DateTime ModifiedAt { get; set; }
        public int ModifiedBy { get; set; }
        public int? ProxyId { get; set; }
        public ChangeType ChangeType { get; set; }
        public bool Hidden { get; set; }
        public int Version { get; set; }
        [ScaffoldColumn(false)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public byte[] RowVersion { get; set; }
        public abstract void SetRecordId(int id);
    }
}
