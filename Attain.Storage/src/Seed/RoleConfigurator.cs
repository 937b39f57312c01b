/*
 * Caches all role, permission and subject rows in static lists so seed code can turn titles into
 * entities and ids. The constructor loads the three tables and passes them to Initialize, and the
 * lookup methods then search those lists by Title. The lists are static, so every instance shares
 * them, and the latest constructor's data replaces earlier data.
 */
namespace Attain.Storage.Seed
{
    using Attain.Storage.Entities;
    using Microsoft.Extensions.DependencyInjection;
    using System.Collections.Generic;
    using System.Linq;

    /* This is the Role Configurator, which is a helper class used for seeding role configurations */
    [Export]
    public class RoleConfigurator
    {
        /// <summary>
        /// Makes the three assignments in Initialize happen as one step.
        /// </summary>
        private static object _lock = new object();
        private static List<SECPermission> _permissions = new List<SECPermission>();
        private static List<SECRole> _roles = new List<SECRole>();
        private static List<SECSubject> _subjects = new List<SECSubject>();

        public RoleConfigurator(AttainDbContext db)
        {
            /* Populate the roles, subjects, and permissions */
            Initialize
            (
                db.Set<SECRole>().ToList(),
                db.Set<SECPermission>().ToList(),
                db.Set<SECSubject>().ToList()
            );
        }

        /// <summary>
        /// Keeps the caller's list references rather than copies of them.
        /// </summary>
        internal void Initialize(List<SECRole> roles, List<SECPermission> permissions, List<SECSubject> subjects)
        {
            lock (_lock)
            {
                _roles = roles;
                _permissions = permissions;
                _subjects = subjects;
            }
        }

        /// <summary>
        /// Each Single lookup throws InvalidOperationException when a title matches no row or more
        /// than one row; with the initial empty lists every lookup throws.
        /// </summary>
        internal SECSubjectToRoleToPermission Add(string role, string permission, string subject)
        {
            return new SECSubjectToRoleToPermission()
            {
                /* Cross references for role, permission, and subject (SubjectToRoleToPermission) */
                RoleId = _roles.Single(e => e.Title == role).Id,
                PermissionId = _permissions.Single(e => e.Title == permission).Id,
                SubjectId = _subjects.Single(e => e.Title == subject).Id
            };
        }

        internal SECRole GetRole(string role)
        {
            return _roles.Single(e => e.Title == role);
        }

        public SECSubject GetSubject(string subject)
        {
            return _subjects.Single(e => e.Title == subject);
        }
    }
}
