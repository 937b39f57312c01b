/*
 * Builds option lists for an account-settings screen. Each list entry is an
 * AccountSettingsOptionModel whose InternalName holds the stored value and whose Title holds the
 * displayed text. EnumToAccountSettingsOptionModel reuses ToAccountSettingsOptionModel to attach
 * every member of the value's enum as Options. The sign-in helper attaches a fixed list of five
 * choices instead.
 */
using System;
using System.Collections.Generic;
using Attain.Contract.Models;

namespace Attain.Contract.Misc
{
    public class CoreUtils
    {
        public static ICollection<AccountSettingsOptionModel> ToAccountSettingsOptionModel(Type enumType)
        {
            List<AccountSettingsOptionModel> models = new();
            // Enum.GetValues throws ArgumentException when enumType is not an enum type, and it
            // returns the members ordered by the unsigned magnitude of their values.
            Array values = Enum.GetValues(enumType);
            foreach (var value in values)
            {
                // The numeric value becomes InternalName and the member name becomes Title, so a
                // member Weekly = 2 gives "2" and "Weekly". Convert.ToInt32 throws
                // OverflowException for values outside the int range.
                models.Add(new AccountSettingsOptionModel() { InternalName = Convert.ToInt32(value).ToString(), Title = value.ToString() });
            }
            return models;
        }

        public static AccountSettingsOptionModel EnumToAccountSettingsOptionModel(Enum value)
        {
            return new AccountSettingsOptionModel()
            {
                InternalName = Convert.ToInt32(value).ToString(),
                Title = value.ToString(),
                Options = ToAccountSettingsOptionModel(value.GetType())
            };
        }

        public static string CronScheduleToDescription(string schedule)
        {
            throw new NotImplementedException("Uses NCrontab custom lib not ported to .NET8");
        }

        public static DateTime CronDeltaToDescription(string schedule)
        {
            throw new NotImplementedException("Uses NCrontab custom lib not ported to .NET8");
        }

        public static AccountSettingsOptionModel SignInExpirationToAccountSettingsOptionModel(string value)
        {
            // The Title comes from an explicit conversion to SignInExpirationModel and then back
            // to string.
            SignInExpirationModel model = (SignInExpirationModel)value;
            return new AccountSettingsOptionModel()
            {
                InternalName = value,
                Title = (string)model,
                Options = new List<AccountSettingsOptionModel>()
                {
                    new AccountSettingsOptionModel()
                    {
                        // Each InternalName is the raw string passed to FromString, so a current
                        // value equal to one of these five strings matches that option.
                        InternalName = "0",
                        Title = (string)SignInExpirationModel.FromString("0")
                    },
                    new AccountSettingsOptionModel()
                    {
                        InternalName = "+30",
                        Title = (string)SignInExpirationModel.FromString("+30")
                    },
                    new AccountSettingsOptionModel()
                    {
                        InternalName = "60",
                        Title = (string)SignInExpirationModel.FromString("60")
                    },
                    new AccountSettingsOptionModel()
                    {
                        InternalName = "1440",
                        Title = (string)SignInExpirationModel.FromString("1440")
                    },
                    new AccountSettingsOptionModel()
                    {
                        InternalName = "x",
                        Title = (string)SignInExpirationModel.FromString("x")
                    },
                }
            };
        }
    }
}
