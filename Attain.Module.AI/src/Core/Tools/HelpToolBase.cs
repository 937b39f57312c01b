/*
 * Gives help-library chat tools a shared base: the constructor requires a reader, an index cache
 * and an account context, and derived tools use these through protected members. The index for a
 * version comes from the cache, with the reader passed along on each request. The static helpers
 * turn help records into wire values: lowercase kind names, relative links, small category objects
 * and JSON error strings.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Module.AI.Core.Help;
using Attain.Module.Help.Contract.Reading;
using Newtonsoft.Json;
namespace Attain.Module.AI.Core.Tools;
public abstract class HelpToolBase : ChatToolBase
{
    private readonly IHelpReader _reader;
    private readonly IHelpCorpusCache _cache;
    private readonly IAccountContextService _accountContext;
    protected const string NullLinkRule = "A null link means the article is shown on its own Attain screen, not in the help library: name it by its title, without a link.";
    protected HelpToolBase(ILog log, IHelpReader reader, IHelpCorpusCache cache, IAccountContextService accountContext)
        : base(log)
    {
        _reader = reader ?? throw new ArgumentNullException("reader");
        _cache = cache ?? throw new ArgumentNullException("cache");
        _accountContext = accountContext ?? throw new ArgumentNullException("accountContext");
    }
    protected static string RunningVersion => "7.5.1112";
    protected bool IsEditor => _accountContext.HasFeature(61);
    protected Task<HelpIndex> GetIndexAsync(string version)
    {
        return _cache.GetAsync(_reader, version);
    }
    protected static string WireKind(HelpKind kind)
    {
        // Uses invariant culture so the output does not depend on the server's locale:
        // HelpKind.Chapter always becomes "chapter".
        return kind.ToString().ToLowerInvariant();
    }
    protected static string? LinkOf(string slug, string? anchor)
    {
        // With slug "setup" and anchor "tax" this gives "./help/setup#tax". A null or empty anchor
        // gives "./help/setup" with no trailing '#'.
        if (!string.IsNullOrEmpty(anchor))
        {
            return "./help/" + slug + "#" + anchor;
        }
        return "./help/" + slug;
    }
    protected static string? LinkOf(HelpKind kind, string slug, string anchor)
    {
        // A null result here is the case NullLinkRule tells the model to describe by title only.
        if (kind is HelpKind.Chapter or HelpKind.Screen)
        {
            return null;
        }
        return LinkOf(slug, anchor);
    }
    protected static object? CategoryOf(HelpCategoryRecord? category)
    {
        if (category != null)
        {
            // Keeps only the slug and title. A null category yields null.
            return new
            {
                slug = category.Slug,
                title = category.Title
            };
        }
        return null;
    }
    protected static string Error(string format, string message)
    {
        // Error("json", "bad id") produces {"error":"bad id","next_step":{"format":"json"}}.
        return JsonConvert.SerializeObject(new
        {
            error = message,
            next_step = new { format }
        });
    }
}
