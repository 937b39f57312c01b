using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// Provide uplink or downlink directions/instructions to update an entity in a specific system.
    /// Uplink instruction is to update the Attain entity instance (PERSON).
    /// Downlink instruction is to update data in a System.
    /// </summary>
    public class ITGAction : VersionableWithHistory<ITGActionHistory>
    {
        public override int Id { get; set; }
        /// <summary>
        /// Friendly name of the concept that is being added or updated by this action.
        /// </summary>
        public required string Title { get; set; }
        /// <summary>
        /// The field on the Attain entity that will provide the value to be added or updated in the SYSTEM 
        /// or vice-versa from SYSTEM to Attain field is only for document definition.
        /// </summary>
        public required string Field { get; set; }
        /// <summary>
        /// The JavaScript expression used to calculate the value ${value}
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Type of change that should happen on the Target.
        /// </summary>
        public int Action { get; set; }
        /// <summary>
        /// FEN | PIP
        /// </summary>
        public required string System { get; set; }
        /// <summary>
        /// USR | PRO
        /// </summary>
        public required string Type { get; set; }
        /// <summary>
        /// ADDRESSLN1 | PERSONTYPEID (Use the ${value} substitution)
        /// </summary>
        public required string Target { get; set; }
        /// <summary>
        /// _  | MAILABLE
        /// </summary>
        public required string TargetValue { get; set; }
        /// <summary>
        /// Used for Custom fields.
        /// &lt;CUSTOM_DATA_LIST tableName="Membership_Application"&gt;
        ///   &lt;CUSTOM_DATA_RECORD&gt;
        ///     &lt;CUSTOM_DATA_FIELD dbFieldName="apDate1"&gt;
        ///       &lt;CUSTOF_DATA_FIELD_VALUE&gt;2023-12-21&lt;/CUSTOM_DATA_FIELD_VALUE&gt;
        ///     &lt;/CUSTOM_DATA_FIELD&gt;
        ///   &lt;/CUSTOM_DATA_RECORD&gt;
        /// &lt;/CUSTOM_DATA_LIST&gt;
        /// </summary>
        public string TargetParent { get; set; }
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(ITGActionHistory history)
        {
            history.Id = Id;
            history.Title = Title;
            history.Field = Field;
            history.Value = Value;
            history.Action = Action;
            history.System = System;
            history.Type = Type;
            history.Target = Target;
            history.TargetParent = TargetParent;
            history.TargetValue = TargetValue;
        }
    }
    public class ITGActionHistory : History
    {
        public int Id { get; set; }
        /// <summary>
        /// Friendly name of the concept that is being added or updated by this action.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// The field on the Attain entity that will provide the value to be added or updated in the SYSTEM 
        /// or vice-versa from SYSTEM to Attain field is only for document definition.
        /// </summary>
        public string Field { get; set; }
        /// <summary>
        /// The JavaScript expression used to calculate the value ${value}
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Type of change that should happen on the Target.
        /// </summary>
        public int Action { get; set; }
        /// <summary>
        /// FEN | PIP
        /// </summary>
        public string System { get; set; }
        /// <summary>
        /// USR | PRO
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// ADDRESSLN1 | PERSONTYPEID (Use the ${value} substitution)
        /// </summary>
        public string Target { get; set; }
        /// <summary>
        /// _  | MAILABLE
        /// </summary>
        public string TargetValue { get; set; }
        /// <summary>
        /// Used for Custom fields.
        /// &lt;CUSTOM_DATA_LIST tableName="Membership_Application"&gt;
        ///   &lt;CUSTOM_DATA_RECORD&gt;
        ///     &lt;CUSTOM_DATA_FIELD dbFieldName="apDate1"&gt;
        ///       &lt;CUSTOF_DATA_FIELD_VALUE&gt;2023-12-21&lt;/CUSTOM_DATA_FIELD_VALUE&gt;
        ///     &lt;/CUSTOM_DATA_FIELD&gt;
        ///   &lt;/CUSTOM_DATA_RECORD&gt;
        /// &lt;/CUSTOM_DATA_LIST&gt;
        /// </summary>
        public string TargetParent { get; set; }

        public override void SetRecordId(int id) => Id = id;
    }
}
