/*
 * A recurring job that runs user provisioning through a provider chosen by name. It reads the
 * provisioning method from settings and asks the factory for the matching provider, then awaits
 * that provider's ProvisionAsync. A missing setting or an unknown method ends the run early with a
 * warning progress message instead of an exception.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Configuration;
using Attain.Contract.Providers.Provisioning;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using ILog = Attain.Contract.Logging.ILog;

namespace Attain.Core.Jobs
{
    [RecurringJob("job*auto-user-admin")]
    public class AutoUserAdminJob : RecurringJobBase
    {
        private readonly IUserProvisioningProviderFactory _provisioningProviderFactory;
        private readonly ISettingsUtilityService _settingsUtility;

        public AutoUserAdminJob(
            IUserProvisioningProviderFactory provisioningProviderFactory,
            ISettingsUtilityService settingsUtility,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _provisioningProviderFactory = provisioningProviderFactory ?? throw new ArgumentNullException(nameof(provisioningProviderFactory));
            _settingsUtility = settingsUtility ?? throw new ArgumentNullException(nameof(settingsUtility));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting auto user admin (RALDEDEX) provisioning...");

            var method = _settingsUtility.GetSetting<string>(x => x.AutoUserAdminMethod);

            // Null, empty and whitespace-only settings all count as not configured. The run
            // returns before the factory is called.
            if (string.IsNullOrWhiteSpace(method))
            {
                progress.Update("warning", "Auto user admin provisioning method is not configured. Skipping.");
                return;
            }

            var provider = _provisioningProviderFactory.Get(method);

            // A null provider means the factory does not recognise the configured name. The run
            // logs that name in the warning so the mismatch is visible.
            if (provider == null)
            {
                progress.Update("warning", $"No provisioning provider found for method '{method}'. Skipping.");
                return;
            }

            progress.Update("info", $"Running provisioning via method '{method}'...");
            // Exceptions from the provider propagate out of the job, so the completion message is
            // written only after a successful run.
            await provider.ProvisionAsync();
            progress.Update("info", "Auto user admin provisioning completed.");
        }
    }
}
