namespace Attain.Api.Configuration.Hangfire;

using global::Hangfire.Server;

/// <summary>
/// A Hangfire background process of the program.
/// </summary>
public interface IAttainBackgroundProcess : IBackgroundProcess
{
}
