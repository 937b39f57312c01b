/*
 * Runs work in the background under the account context of the caller: the account and request
 * context read when the work is started are set again before the work runs, so code that reads the
 * account context during the work (the push call) sees the caller's account.
 */
using Attain.Contract;

namespace Attain.Core
{
    public static class AttainTask
    {
        public static Task RunWithContext(IAccountContext accountContext, Func<Task> action)
        {
            ArgumentNullException.ThrowIfNull(accountContext);
            ArgumentNullException.ThrowIfNull(action);

            var account = accountContext.Service.Get();
            var request = accountContext.Service.GetRequestContext();

            return Task.Run(async () =>
            {
                if (request != null)
                {
                    accountContext.Service.SetRequestContext(request, account);
                }
                else if (account != null)
                {
                    accountContext.Service.Set(account);
                }

                await action();
            });
        }
    }
}
