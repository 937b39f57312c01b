/*
 * One type for a subject, with a key, a title, an order, built-in, active and default flags, and
 * whether an agree note is required.
 */
namespace Attain.Contract.Sync
{
    public class REFTypeModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public int SubjectId { get; set; }
        public bool BuiltIn { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
        public int Order { get; set; }
        public bool ReqAgreeNote { get; set; }

        /// <summary>
        /// The remaining fields are integer options for deliverables, targets and indicators, two
        /// date-clearing flags, an auto link type id and an indicator link requirement.
        /// SerializedStatuses holds statuses serialized into a single string.
        /// </summary>
        public int DeliverableOption { get; set; }//V6
        public int TargetOption { get; set; }//V6
        public int IndicatorOption { get; set; }//V6
        public bool ClearDates { get; set; }//V6
        public bool AutoClearDates { get; set; }//V6
        public int AutoLinkTypeId { get; set; }//V6
        public bool IndLinkRequired { get; set; }//V6

        public string SerializedStatuses { get; set; }//V6
    }
}
