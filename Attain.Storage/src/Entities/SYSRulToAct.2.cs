/*
 * Link entity joining one SYSRule to one REFAction, with a history class that snapshots the pair.
 * Both foreign keys are non-nullable ints, so every link needs both a rule and an action.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSRulToAct : VersionableWithHistory<SYSRulToActHistory>
    {
        public override int Id { get; set; }

        #region Link0
        /// <summary>
        /// Rule that will do this action
        /// </summary>
        [ForeignKey(nameof(Rule))]
        public int RuleId { get; set; }
        /// <summary>
        /// Rule that will do this action
        /// </summary>
        public virtual SYSRule? Rule { get; set; }

        [ForeignKey(nameof(Action))]
        public int ActionId { get; set; }
        /// <summary>
        /// Action to execute
        /// </summary>
        public virtual REFAction? Action { get; set; }
        #endregion

        #region Model0

        public override int GetRecordId() => Id;

        protected override void OnCreateHistory(SYSRulToActHistory history)
        {
            // Unlike the review and password-reset entities, the history here also copies Id
            // directly, alongside RuleId and ActionId.
            history.Id = this.Id;
            history.RuleId = this.RuleId;
            history.ActionId = this.ActionId;
        }
        #endregion
    }

    public class SYSRulToActHistory : History
    {
        public int Id { get; set; }
        public int RuleId { get; set; }
        public int ActionId { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
