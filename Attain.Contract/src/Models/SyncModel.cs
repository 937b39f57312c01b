/*
 * Holds an optional last-update time, where null means no value was given.
 */
using System;

namespace Attain.Contract.Models
{
    public class SyncModel
    {
        #region Public Properties

        public DateTime? LastUpdateDateTime { get; set; }

        #endregion Public Properties
    }
}
