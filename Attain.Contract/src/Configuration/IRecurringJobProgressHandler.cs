/*
 * Gives a running job a service provider, a call to set up the worker account context for a given
 * job type, an integer progress update, and a typed message update with data.
 */
namespace Attain.Contract.Configuration;

public interface IRecurringJobProgressHandler
{
    IServiceProvider ServiceProvider { get; }

    void EnsureWorkerAccountContext(Type jobType);
    void UpdateProgress(int progress);
    void Update(string type, string message, object data = null);
}
