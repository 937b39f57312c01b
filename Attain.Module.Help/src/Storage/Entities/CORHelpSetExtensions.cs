/*
 * Single-article lookups on the CORHelp set that eagerly load the category and, through the string
 * include path "Tags.Tag", each link's tag. Both return null via FirstOrDefault when no row
 * matches.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Attain.Module.Help.Storage.Entities;

public static class CORHelpSetExtensions
{
    public static CORHelp GetById(this DbSet<CORHelp> set, int id)
        => set
            .Include(p => p.Category)
            .Include("Tags.Tag")
            .FirstOrDefault(p => p.Id == id);

    public static CORHelp GetBySlug(this DbSet<CORHelp> set, string slug)
        => set
            .Include(p => p.Category)
            .Include("Tags.Tag")
            .FirstOrDefault(p => p.Slug == slug);
}
