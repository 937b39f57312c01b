/*
 * Builds a key string from the current period and the host environment. The year, two-digit month
 * and week of the year form a token, followed by a machine pool name, the OS version and the
 * terminal type. The period and OS parts are hex-encoded, so the key changes from week to week and
 * differs between hosts.
 */
using Attain.Core.Contract.Extensions;
using System.Globalization;
using System.Text;

namespace Attain.Api.Configuration
{
    public class AttainKeyGenerator
    {
        public static string StringToHex(string input)
        {
            // Each UTF-16 char becomes at least two lowercase hex digits, so "AB" gives "4142".
            // Chars above 0xFF take more digits than the capacity estimate allows for.
            var hex = new StringBuilder(input.Length * 2);
            foreach (var c in input)
                hex.AppendFormat("{0:x2}", (int)c);
            return hex.ToString();
        }

        public static string GeneratePrivateKey()
        {
            // ---------------------------------------------------------------------
            // Period Part
            // ---------------------------------------------------------------------            
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            Calendar calendar = CultureInfo.CurrentCulture.Calendar;
            // Weeks start on Monday, and week 1 is the week that contains the first day of the
            // year.
            int week = calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstDay, DayOfWeek.Monday);

            // ---------------------------------------------------------------------
            // Environemnt Part
            // ---------------------------------------------------------------------            
            string term = Environment.GetEnvironmentVariable("TERM");
            // Only machine-level variables are read; when the variable is unset, the pool name is
            // GENERIC.
            string machine_pool = Environment.GetEnvironmentVariable("ATTAIN_MACHINE_POOL", EnvironmentVariableTarget.Machine) ?? "GENERIC";
            string machine_os = Environment.OSVersion.ToString().Replace(" ", "");

            string token = $"{year}{month:D2}W{week:D2}";
            // Period-Machine:TTY
            string key = $"{StringToHex(token)}-{machine_pool}:{StringToHex(machine_os)}-{term}";

            return key;
        }

        public static string GenerateKey()
        {
            string key = GeneratePrivateKey();

            return key;
        }
    }
}
