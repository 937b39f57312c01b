/*
 * Names one setting and its chosen option, both by internal name.
 */
namespace Attain.Contract.Models
{
    public class AccountSettingUpdateModel
    {
        public string SettingInternalName { get; set; }
        public string SelectedOptionInternalName { get; set; }
    }
}
