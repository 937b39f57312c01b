/*
 * Holds a sign-in expiry setting and converts it to and from text. FromString reads a short code
 * form and ToString produces display text, and the implicit operators go through these two. The
 * two text forms differ, so a string made by ToString is not in the form FromString reads.
 */
using System;

namespace Attain.Contract.Models
{
    public class SignInExpirationModel
    {
        public bool Disabled { get; set; }

        public int Minutes { get; set; }

        public bool Session { get; set; }

        public bool Sliding { get; set; }

        public override string ToString()
        {
            // Only 1, 60 and 1440 get words; 90 shows as "90 Minutes". Sliding adds a prefix, as
            // in "Sliding One Hour".
            string formatMinutes(int min) => min == 1 ? "One Minute" : (min == 60 ? "One Hour" : (min == 1440 ? "One Day" : $"{min} Minutes"));
            // Disabled wins over Session, and both hide Minutes.
            if (Disabled) return "Disabled";
            if (Session) return "Session Close";
            return (Sliding ? "Sliding " : string.Empty) + formatMinutes(Minutes);
        }

        static string StringFromValue(string value, out int minutes, out bool disabled, out bool session, out bool sliding)
        {
            minutes = 0;
            disabled = false;
            session = false;
            sliding = false;
            // Matching is done on the lowercased text, so "X" also means session.
            switch (value?.ToLower()) 
            {
                case "0":
                    disabled = true;
                    break;
                case "x":
                    session = true;
                    break;
                // A null or empty value falls back to 1440 minutes.
                case null or "":
                    minutes = 1440;
                    break;
                default:
                    // A leading "+" marks sliding and is stripped, so "+30" gives 30 sliding
                    // minutes. "+" alone or "abc" gives 1440.
                    if (sliding = value.StartsWith("+"))
                        value = value.Substring(1);
                    minutes = int.TryParse(value, out int temp) ? temp : 1440;
                    break;
            }
            // The return value is always empty; the results come only through the out parameters.
            return string.Empty;
        }

        public static SignInExpirationModel FromString(string value)
        {
            StringFromValue(value, out var minutes, out bool disabled, out bool session, out bool sliding);
            return new SignInExpirationModel()
            {
                Disabled = disabled,
                Minutes = minutes,
                Session = session,
                Sliding = sliding
            };
        }

        public static implicit operator string(SignInExpirationModel model)
        {
            return model?.ToString();
        }

        public static implicit operator SignInExpirationModel(string value)
        {
            return SignInExpirationModel.FromString(value);
        }
    }
}
