/*
 * A recurring job exposes one parameterless async entry point and returns no result.
 */
namespace Attain.Contract.Configuration;

public interface IRecurringJob
{
    Task ExecuteAsync();
}
