/*
 * Registers the seeder for AttainDbContext twice, once under its own type and once as
 * IStorageSeeder, and passes the seed data provider factory to the base seeder. It also holds
 * shared label strings and numeric seeding priority constants.
 */
#nullable enable

using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Contract.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Attain.Storage;

[Export(typeof(AttainDbSeeder))]
[Export(typeof(IStorageSeeder))]
public class AttainDbSeeder : StorageSeederBase, IStorageSeeder
{
    public AttainDbSeeder(SeedDataProviderFactory factory) : base(factory)
    {

    }

    /// <summary>
    /// Names AttainDbContext as the context type this seeder targets.
    /// </summary>
    public override Type StorageContextType => typeof(AttainDbContext);

    /// <summary>
    /// The class is public, but its constants are internal, so only this assembly can use them.
    /// DeliverableTarget is a constant interpolation that evaluates to "Achievement Deliverable
    /// Target".
    /// </summary>
    public class Labels
    {
        internal const string Achievement = "Achievement";
        internal const string Organization = "Organization";
        internal const string Individual = "Individual";
        internal const string Indicator = "Achievement Indicator";
        internal const string DeliverableTarget = $"{Achievement} Deliverable Target";
        internal const string SupportTicket = "Support Ticket";
        internal const string Note = "Note";
        internal const string Task = "Task";
        internal const string Source = "Source";
        internal const string Signal = "Signal";

        /// <summary>
        /// nameof yields the identifier text, so Read equals "Read", and the same holds for the
        /// other nameof labels.
        /// </summary>
        internal const string Read = nameof(Read);
        internal const string Write = nameof(Write);
        internal const string Link = nameof(Link);
        internal const string Grant = nameof(Grant);

        internal const string Administrator = nameof(Administrator);
        internal const string Leader = nameof(Leader);
        internal const string Owner = nameof(Owner);
        internal const string Peer = nameof(Peer);
        internal const string Manager = nameof(Manager);
        internal const string DirectReport = "Direct Report";
        internal const string Report = nameof(Report);
        internal const string Contributor = nameof(Contributor);
        internal const string Viewer = nameof(Viewer);
    }

    /// <summary>
    /// The values leave gaps, such as 20, 30, 35, so a new priority can fit between two existing
    /// ones without renumbering. Licensing occupies 60 to 62, and the following groups rise through
    /// 100, 110, 150, 190 and 200 to 230.
    /// </summary>
    public static class AttainDbSeederPriority
    {
        public const int Settings = 20;
        public const int Subjects = 30;
        public const int Roles = 35;
        public const int Permissions = 40;
        public const int PermissionLevels = 50;

        public const int Licenses = 60;
        public const int Features = 61;
        public const int LicenseFeatures = 62;

        public const int Statuses = 100;
        public const int Types = 110;

        public const int Organizations = 150;

        public const int Templates = 190;

        public const int Who = 200;
        public const int Actions = 210;
        public const int EventTypes = 220;
        public const int Rules = 230;

        /// <summary>
        /// Accounts, Authenticators and Identities are consecutive, 1000 to 1002, above every other
        /// value here.
        /// </summary>
        public const int Accounts = 1000;
        public const int Authenticators = 1001;
        public const int Identities = 1002;
    }
}
