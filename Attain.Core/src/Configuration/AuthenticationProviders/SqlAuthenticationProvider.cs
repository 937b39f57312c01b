/*
 * Checks a user name and password against stored accounts for the provider type SQL. The checks
 * run in a fixed order: the account must exist, be active, and have a stored password that
 * validates. Every failure throws AttainException rather than returning false, and the elapsed
 * time is traced on each exit path.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Attain.Storage.Entities;
using Attain.Storage;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Contract.Misc;

namespace Attain.Core.Configuration.AuthenticationProviders
{
    [Export(typeof(IAuthenticationProvider))]
    public class SqlAuthenticationProvider : AuthenticationProvider, IAuthenticationProvider
    {
        public SqlAuthenticationProvider(UtilityDependencies utilityDependencies) : base(utilityDependencies)
        {
        }

        public override string Type => "SQL";

        public override bool Authenticate(string username, string password, out string message)
        {
            return AuthenticateSqlUser(username, password, out message);
        }

        private bool AuthenticateSqlUser(string username, string password, out string message)
        {
            Log.Info($"Requested SQL user authentication for '{username}'.");

            Stopwatch sw = new();
            sw.Start();

            bool valid = true;
            message = null;
            // The name is lowercased before lookup, so 'Alice' and 'alice' query the same account;
            // a null username passes through as null.
            CORAccount acc = Db.Set<CORAccount>().SingleByAccName(username?.ToLower(), true);
            if (acc == null)
            {
                Log.Info($"Sign in failed. Reason: invalid account name. u='{username}'.");
                valid = false;

                sw.Stop();
                Log.TraceApi("SqlAuthenticationProvider", Utils.GetMethodName(), sw.Elapsed);

                // A missing account reports Source inactiveacc, the same tag an inactive account
                // gets, so callers that branch on Source treat the two cases alike.
                throw new AttainException("The account does not exist.") { Source = "inactiveacc" };
            }

            if (!acc.Active)
            {
                Log.Info($"Sign in failed. Reason: the account is inactive. u='{username}'.");
                valid = false;

                sw.Stop();
                Log.TraceApi("SqlAuthenticationProvider", Utils.GetMethodName(), sw.Elapsed);

                throw new AttainException("The account is inactive.") { Source = "inactiveacc" };
            }

            // An account with no stored password always fails here, before PasswordHash is ever
            // called.
            if (acc.Password == null || !PasswordHash.ValidatePassword(password, acc.Password))
            {
                Log.Info($"Sign in failed. Reason: invalid account password. u='{username}'.");
                valid = false;

                sw.Stop();
                Log.TraceApi("SqlAuthenticationProvider", Utils.GetMethodName(), sw.Elapsed);

                // Source wrongpass lets callers tell a bad password apart from the account errors
                // above.
                throw new AttainException("The password is incorrect. Please reenter or use Forgot Password to reset.") { Source = "wrongpass" };
            }

            sw.Stop();
            Log.TraceApi("SqlAuthenticationProvider", Utils.GetMethodName(), sw.Elapsed);

            // Reaching this line means every check passed, so the result is true and message is
            // null.
            return valid;
        }

        public override void Expire(string username)
        {
            Log.Info($"SQL user '{username}' authentication expired.");
        }

        protected override void OnDisposing()
        {
        }
    }
}
