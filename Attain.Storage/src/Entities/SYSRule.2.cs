/*
 * Workflow rule entity with versioned history. A rule names the event type that triggers it, an
 * optional condition string and an optional job, and carries the Immediate, Active and Type
 * values. It links to SYSRulToAct rows as well as RULEvtToWho and RULEvtToInd rows.
 * OnCreateHistory copies the scalar fields, including Id, into a SYSRuleHistory; the link
 * collections are not part of a snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Contract.Enums;
using System.Text.Json;
using System.Text.Json.Nodes;
using Attain.Contract.Models;
using Attain.Contract;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// Event that triggers a workflow
    /// </summary>
    public class SYSRule : VersionableWithHistory<SYSRuleHistory>
    {
        public override int Id { get; set; }

        /// <summary>
        /// What type of event will trigger this workflow?
        /// </summary>
        [ForeignKey(nameof(EventType))]
        public int EventTypeId { get; set; }

        public virtual REFEventType? EventType { get; set; }

        /// <summary>
        /// Stored as free text; nothing in this class parses or checks it.
        /// </summary>
        public string? EventCondition { get; set; }
        /// <summary>
        /// Job to trigger
        /// </summary>
        [ForeignKey(nameof(Job))]
        public int? JobId { get; set; }

        #region Nav

        /// <summary>
        /// JobId is nullable, so a rule may have no job.
        /// </summary>
        public virtual SYSJob? Job { get; set; }

        #endregion

        /// <summary>
        /// Terminates all cascade workflow processing until it's finished
        /// </summary>
        public bool Immediate { get; set; }

        /// <summary>
        /// Only active rules are processed
        /// </summary>
        public bool Active { get; set; }

        public RuleType Type { get; set; }

        #region Nav0

        public virtual ICollection<RULEvtToWho>? RuleToWho { get; set; }
        public virtual ICollection<RULEvtToInd>? RuleToInd { get; set; }
        /// <summary>
        /// Holds the SYSRulToAct rows whose RuleId points at this rule.
        /// </summary>
        public virtual ICollection<SYSRulToAct>? RuleToAction { get; set; }

        #endregion
        #region Model0

        public override int GetRecordId() => Id;

        protected override void OnCreateHistory(SYSRuleHistory history)
        {
            history.Id = this.Id;
            history.EventTypeId = this.EventTypeId;
            history.EventCondition = this.EventCondition;
            history.JobId = this.JobId;
            history.Immediate = this.Immediate;
            history.Active = this.Active;
            history.Type = this.Type;
        }
        #endregion

    }

    public class SYSRuleHistory : History
    {
        public int Id { get; set; }

        /// <summary>
        /// Unlike the other history classes here, SYSRuleHistory keeps an EventType navigation, so
        /// history rows hold a foreign key to REFEventType.
        /// </summary>
        [ForeignKey(nameof(EventType))]
        public int EventTypeId { get; set; }

        public virtual REFEventType? EventType { get; set; }

        public string? EventCondition { get; set; }
        public int? JobId { get; set; }
        public bool Immediate { get; set; }
        public bool Active { get; set; }
        public RuleType Type { get; set; }
        public override void SetRecordId(int id)
        {
            this.Id = id;
        }
    }
}
