/*
 * Describes a suggestion with an optional id and achievement id, free-form Data text, an active
 * flag and a navigation action tile.
 */
using System;
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class SuggestionItemModel
    {
        #region Public Properties

        public int? Id { get; set; }
        public string InternalRef { get; set; }

        public string Title { get; set; }

        public bool Active { get; set; }

        public string Data { get; set; }

        public int? AchId { get; set; }

        public SuggestionNavigationActionTileModel Action { get; set; }

        #endregion Public Properties
    }
}
