/*
 * Describes setting options as a tree: each node has a title, an internal name, a selected flag
 * and child options.
 */
namespace Attain.Contract.Models
{
    public class AccountSettingsOptionModel
    {
        public string Title { get; set; }
        public string InternalName { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Starts empty, so leaf nodes need no null check.
        /// </summary>
        public ICollection<AccountSettingsOptionModel> Options { get; set; } = new List<AccountSettingsOptionModel>();
    }
}
