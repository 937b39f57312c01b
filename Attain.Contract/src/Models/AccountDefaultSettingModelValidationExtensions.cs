/*
 * Sets the value of the setting "general*show-inactive-ind" from the InactiveIndividualsDefaultOn
 * feature of account expAccId: "1" when on, "0" when off. Other settings, or calls without an
 * account context, leave Value untouched.
 */
using Attain.Contract;
using Attain.Contract.Models;

// See: https://stackoverflow.com/a/7173316
namespace Attain.Contract.Models
{
    public static class AccountDefaultSettingModelValidationExtensions
    {
        public static void Validate(this AccountDefaultSettingModel defaultValue, IAccountContextService acc = null, int? expAccId = null)
        {
            if (defaultValue.InternalRef == "general*show-inactive-ind" && acc != null)
            {
                var isOn = acc.HasFeatureActually((int)Enums.FeatureType.InactiveIndividualsDefaultOn, expAccId);
                defaultValue.Value = isOn ? "1" : "0";
            }
        }
    }
}
