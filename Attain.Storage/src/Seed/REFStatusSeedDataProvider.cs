/*
 * Supplies the fixed set of status reference rows that the storage seeder writes, grouped by
 * subject: Achievement, Individual, Organization, Achievement Indicator, Support Ticket, Task,
 * Source and Signal. GetEntities chains New calls, each describing one status, with Update calls
 * that amend an earlier entry named by its InternalRef, the key handed to the base class. Each
 * row's SubjectId comes from a subject lookup on a lazily created role configurator, which is
 * first built when GetEntities runs. The keys are the strings "1" to "39", and each subject has
 * exactly one row marked Default.
 */
using System;
using System.Collections.Generic;

using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

/// <summary>
/// The Statuses priority attribute sets where this provider falls in the seeder's ordering. It is
/// the only provider in this set that carries a priority attribute; the suggestion and support
/// category providers have none. The base class is given InternalRef as the key for every row, and
/// Update calls name their target by that same string. Any new status therefore needs a fresh
/// string such as "40", not a reuse of an existing value such as "3".
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Statuses)]
public class REFStatusSeedDataProvider(Lazy<RoleConfigurator> lazyRoleConfigurator) : SeedDataProviderBase<REFStatus>(e => e.InternalRef)
{
    /// <summary>
    /// Lazy defers creating the RoleConfigurator until Value is first read, so constructing this
    /// provider does not build it. Later reads return that same instance, so every GetSubject call
    /// in GetEntities goes through one configurator.
    /// </summary>
    private RoleConfigurator RC => lazyRoleConfigurator.Value;
    /// <summary>
    /// A new list is built on each call, and GetSubject runs once per row with the subject's title,
    /// for example "Achievement" for rows "1" to "11" and "20" to "21". Order places statuses
    /// within a subject. For Achievement, "3" Critical is 1, "2" Warning is 2, "10" Draft - Request
    /// is 3 and "1" On Target is 4, up to "11" Unknown at 11, while "20" and "21" reuse 7 and 8.
    /// Individual, Organization and Achievement Indicator rows all use 0. Update "5" leaves
    /// Requires as Complete and NoExpectedIndicators combined as flags. Update "19" renames the
    /// indicator status "Deleted" to "Cancelled".
    /// </summary>
    public override IList<SeedItem<REFStatus>> GetEntities() => new List<SeedItem<REFStatus>>()
        .New(new() { InternalRef = "1", Title = "Open - On Target", Open = true, Order = 4, Color = "#3BAB30", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true, Default = true })
        .New(new() { InternalRef = "2", Title = "Open - Warning", Open = true, Order = 2, Color = "#CFA800", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true })
        .New(new() { InternalRef = "3", Title = "Open - Critical", Open = true, Order = 1, Color = "#E92700", Requires = StatusRequires.Note, SubjectId = RC.GetSubject("Achievement").Id, Active = true })
        .Update("3", s => s.Requires = StatusRequires.Note)
        .New(new() { InternalRef = "4", Title = "Draft - Pending", Open = true, Order = 5, Color = "#91989D", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = false })
        .New(new() { InternalRef = "5", Title = "Closed - Achieved", Open = false, Order = 7, Color = "#4D7ECF", Requires = StatusRequires.Complete, SubjectId = RC.GetSubject("Achievement").Id, Active = true, Achieved = true, ReqAgreeNote = true })
        .Update("5", s => s.Requires = StatusRequires.Complete | StatusRequires.NoExpectedIndicators)
        .New(new() { InternalRef = "6", Title = "Closed - Not Achieved", Open = false, Order = 8, Color = "#455560", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true, ReqAgreeNote = true })
        .New(new() { InternalRef = "7", Title = "Closed - Cancelled", Open = false, Order = 9, Color = "#000000", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true })
        .New(new() { InternalRef = "8", Title = "Deleted", Open = false, Order = 10, Color = "#000000", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true })
        .New(new() { InternalRef = "9", Title = "Open - On Hold", Open = true, Order = 6, Color = "#91989D", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = false })
        .New(new() { InternalRef = "10", Title = "Draft - Request", Open = true, Order = 3, Color = "#009999", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = false })
        .New(new() { InternalRef = "11", Title = "Unknown", Open = false, Order = 11, Color = "#000000", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = false })

        .New(new() { InternalRef = "12", Title = "Active", Open = true, Order = 0, Color = "#808080", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Individual").Id, Active = true, Default = true })
        .New(new() { InternalRef = "13", Title = "Inactive", Open = false, Order = 0, Color = "#E92700", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Individual").Id, Active = true })

        .New(new() { InternalRef = "14", Title = "Active", Open = true, Order = 0, Color = "#2b80df", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Organization").Id, Active = true, Default = true })
        .New(new() { InternalRef = "15", Title = "Inactive", Open = false, Order = 0, Color = "#E92700", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Organization").Id, Active = true })


        //REF_Indicator
        .New(new() { InternalRef = "16", Title = "Expected", Open = true, Order = 0, Color = "#2b80df", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement Indicator").Id, Active = true, Default = true })
        .New(new() { InternalRef = "17", Title = "Completed", Open = false, Order = 0, Color = "#E92700", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement Indicator").Id, Active = true })
        .New(new() { InternalRef = "18", Title = "Not Completed", Open = false, Order = 0, Color = "#E92700", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement Indicator").Id, Active = true })
        .New(new() { InternalRef = "19", Title = "Deleted", Open = false, Order = 0, Color = "#E92700", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement Indicator").Id, Active = true })

        .Update("19", s => s.Title = "Cancelled")

        .New(new() { InternalRef = "20", Title = "On Track", Open = false, Order = 7, Color = "#4D7ECF", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true, Achieved = true, ReqAgreeNote = true })
        .New(new() { InternalRef = "21", Title = "Needs Focus", Open = false, Order = 8, Color = "#455560", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Achievement").Id, Active = true, ReqAgreeNote = true })

        // REF_Support_Ticket
        .New(new() { InternalRef = "22", Title = "New", Open = true, Order = 1, Color = "#91989D", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Support Ticket").Id, Active = true, Default = true })
        .New(new() { InternalRef = "23", Title = "Assigned", Open = true, Order = 2, Color = "#3BAB30", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Support Ticket").Id, Active = true })
        .New(new() { InternalRef = "24", Title = "Closed", Open = false, Order = 3, Color = "#4D7ECF", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Support Ticket").Id, Active = true })
        .New(new() { InternalRef = "25", Title = "Cancelled", Open = false, Order = 4, Color = "#000000", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Support Ticket").Id, Active = true })

        // REF_Task
        .New(new() { InternalRef = "26", Title = "Backlog", Open = true, Order = 5, Color = "#3AACB4", Default = true, Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Task").Id, Active = true })
        .New(new() { InternalRef = "27", Title = "To Do", Open = true, Order = 2, Color = "#4d7ecf", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Task").Id, Active = true })
        .New(new() { InternalRef = "28", Title = "In Progress", Open = true, Order = 1, Color = "#cfa800", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Task").Id, Active = true })
        .New(new() { InternalRef = "29", Title = "On Hold", Open = true, Order = 3, Color = "#8F949E", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Task").Id, Active = true })
        .New(new() { InternalRef = "30", Title = "Complete", Open = false, Order = 4, Color = "#64A05A", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Task").Id, Active = true })
        .New(new() { InternalRef = "31", Title = "Cancelled", Open = false, Order = 6, Color = "#cccccc", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Task").Id, Active = false })

        // REF_Source
        .New(new() { InternalRef = "32", Title = "Proposed", Open = true, Order = 10, Color = "#91989D", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Source").Id, Active = true, Default = true })
        .New(new() { InternalRef = "33", Title = "Accepted", Open = false, Order = 20, Color = "#3BAB30", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Source").Id, Active = true })
        .New(new() { InternalRef = "34", Title = "Rejected", Open = false, Order = 30, Color = "#E92700", Requires = StatusRequires.Note, SubjectId = RC.GetSubject("Source").Id, Active = true })
        .New(new() { InternalRef = "35", Title = "Superseded", Open = false, Order = 40, Color = "#455560", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Source").Id, Active = false })
        .New(new() { InternalRef = "36", Title = "Archived", Open = false, Order = 50, Color = "#455560", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Source").Id, Active = false })
        
        // REF_Signal
        .New(new() { InternalRef = "37", Title = "Active", Open = true, Order = 60, Color = "#D32F2F", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Signal").Id, Active = true, Default = true })
        .New(new() { InternalRef = "38", Title = "Resolved", Open = false, Order = 70, Color = "#F9A825", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Signal").Id, Active = true })
        .Update("38", s => s.Open = false)
        .New(new() { InternalRef = "39", Title = "Acknowledged", Open = true, Order = 80, Color = "#2E7D32", Requires = StatusRequires.Nothing, SubjectId = RC.GetSubject("Signal").Id, Active = true });
}
