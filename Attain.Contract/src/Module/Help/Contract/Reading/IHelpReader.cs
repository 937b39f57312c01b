namespace Attain.Module.Help.Contract.Reading;

/// <summary>
/// Reads the help articles of the Help module as flat records, resolved for one product version.
/// Implemented by the Help module (Attain.Module.Help); read by the AI module's help tools.
/// </summary>
public interface IHelpReader
{
    /// <summary>
    /// A change stamp over the help tables; it differs whenever a help row was added, changed or
    /// removed.
    /// </summary>
    Task<string> GetStampAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The help articles that apply to <paramref name="productVersion"/>, with every category and
    /// the change stamp taken when they were read.
    /// </summary>
    Task<HelpCorpusSnapshot> GetCorpusAsync(string productVersion, CancellationToken cancellationToken = default);
}
