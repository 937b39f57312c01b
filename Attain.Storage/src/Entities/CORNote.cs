/*
 * Holds a versioned note with a title, description, free-form Meta text and an optional type.
 * OnCreateHistory snapshots these scalar fields into a CORNoteHistory row. The three collections
 * reach achievements, indicators and attachments through link entities, and they are left out of
 * the snapshot.
 */
using Attain.Storage.Contract;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class CORNote: VersionableWithHistory<CORNoteHistory>
    {
        public override int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Meta { get; set; }
        [ForeignKey("Type")]
        public int? TypeId { get; set; }
        public virtual REFType Type { get; set; }
        /// <summary>
        /// These link collections are not copied into history, because each link entity keeps its
        /// own history.
        /// </summary>
        public virtual ICollection<CORAchToNote> AchToNote { get; set; }
        public virtual ICollection<AchIndicatorToNote> IndicatorToNote { get; set; }
        public virtual ICollection<CORNoteToAttachment> NoteToAttachment { get; set; }
        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(CORNoteHistory history)
        {
            // Copies the record id together with the content, so a snapshot matches its note even
            // before SetRecordId is called.
            history.Id = Id;
            history.Title = Title;
            history.Description = Description;
            history.Meta = Meta;
            history.TypeId = TypeId;
        }
    }

    public class CORNoteHistory : History
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Meta { get; set; }
        public int? TypeId { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
