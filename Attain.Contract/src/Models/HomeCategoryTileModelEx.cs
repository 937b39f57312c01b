/*
 * Replaces each "[s]" in a tile title with "s", or with nothing when Count is exactly 1, changing
 * the given tile in place and returning it.
 */
using System.Diagnostics.Contracts;

namespace Attain.Contract.Models;

public static class HomeCategoryTileModelEx
{
    public static HomeCategoryTileModel PluralizeTitle(this HomeCategoryTileModel source) {
        source.Title = source.Title.Replace("[s]", source.Count == 1 ? "" : "s");

        return source;
    }
}
