/*
 * Holds static seed values for source types and source authorities as two read-only properties.
 * Each property is expression-bodied, so every read builds a fresh array with fresh entity
 * objects, and a caller that changes a returned item does not affect what the next read gets.
 * SourceTypes repeats the seven entries of REFSourceTypeSeedDataProvider with the same
 * InternalRef, Title, Description, Active and Order values.
 */
using System.Collections.Generic;
using Attain.Module.Sources.Storage.Entities;

namespace Attain.Module.Sources.Storage.Seed;

public static class SourcesSeedData
{
    /// <summary>
    /// Seven types with Order running from 10 to 70 in steps of 10, which leaves room to slot a new
    /// type between two neighbours without renumbering.
    /// </summary>
    public static IEnumerable<REFSourceType> SourceTypes => new REFSourceType[]
    {
        new REFSourceType
        {
            // Only this entry and Strategy Document are Active; the five that follow are seeded as
            // inactive.
            Title = "Official Website",
            InternalRef = "sou-ref-typ-web",
            Description = "Official organizational website",
            Active = true,
            Order = 10
        },
        new REFSourceType
        {
            Title = "Strategy Document",
            InternalRef = "sou-ref-typ-doc-str",
            Description = "Strategic planning document",
            Active = true,
            Order = 20
        },
        new REFSourceType
        {
            Title = "Policy Document",
            InternalRef = "sou-ref-typ-doc-pol",
            Description = "Organizational policy document",
            Active = false,
            Order = 30
        },
        new REFSourceType
        {
            Title = "Financial Document",
            InternalRef = "sou-ref-typ-doc-fin",
            Description = "Financial report or statement",
            Active = false,
            Order = 40
        },
        new REFSourceType
        {
            Title = "Organization Structure",
            InternalRef = "sou-ref-typ-org",
            Description = "Organizational structure document",
            Active = false,
            Order = 50
        },
        new REFSourceType
        {
            Title = "Third Party Research",
            InternalRef = "sou-ref-typ-res",
            Description = "External research report",
            Active = false,
            Order = 60
        },
        new REFSourceType
        {
            Title = "Competitive Intelligence",
            InternalRef = "sou-ref-typ-com",
            Description = "Competitive analysis document",
            Active = false,
            Order = 70
        }
    };

    /// <summary>
    /// Five authorities, each with a distinct InternalRef under the sou-ref-aut prefix; like
    /// SourceTypes, a new array is built on every read.
    /// </summary>
    public static IEnumerable<REFSourceAuthority> SourceAuthorities => new REFSourceAuthority[]
    {
        new REFSourceAuthority
        {
            // Rank climbs from 10 to 90 in steps of 20 in listed order, leaving gaps of 20 between
            // neighbours; all five entries are Active, and unlike the source types this set
            // carries no Order field.
            Title = "Public",
            InternalRef = "sou-ref-aut-pub",
            Rank = 10,
            Description = "Public statements",
            Active = true
        },
        new REFSourceAuthority
        {
            Title = "Customer Provided",
            InternalRef = "sou-ref-aut-cus",
            Rank = 30,
            Description = "Customer-provided documents",
            Active = true
        },
        new REFSourceAuthority
        {
            Title = "Contractual",
            InternalRef = "sou-ref-aut-con",
            Rank = 50,
            Description = "Contractual commitments",
            Active = true
        },
        new REFSourceAuthority
        {
            Title = "Internal Approved",
            InternalRef = "sou-ref-aut-int",
            Rank = 70,
            Description = "Internally approved documents",
            Active = true
        },
        new REFSourceAuthority
        {
            Title = "Executive Confirmed",
            InternalRef = "sou-ref-aut-exe",
            Rank = 90,
            Description = "Executive confirmed",
            Active = true
        }
    };
}
