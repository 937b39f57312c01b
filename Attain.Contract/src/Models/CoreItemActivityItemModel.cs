/*
 * One activity entry: subject, action, two data strings and modification time.
 */
using Attain.Contract.Enums;
using System;

namespace Attain.Contract.Models
{
    public class CoreItemActivityItemModel
    {
        public ActivitySubject Subject { get; set; }
        public ActivityAction Action { get; set; }
        /// <summary>
        /// Rebuilt on every read from the subject's name, a space, and the action's name passed
        /// through the BreakWords extension.
        /// </summary>
        public string Title => $"{this.Subject} {this.Action.ToString().BreakWords()}";
        public string PrimaryData { get; set; }
        public string SecondaryData { get; set; }
        public DateTime ModifiedAt { get; set; }
    }
}
