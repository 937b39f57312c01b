namespace Attain.Api.Tests;

/// <summary>
/// The tests share one running program (one data folder and one boot).
/// </summary>
[CollectionDefinition(Name)]
public class ProgramCollection : ICollectionFixture<AttainApiFactory>
{
    public const string Name = "program";
}
