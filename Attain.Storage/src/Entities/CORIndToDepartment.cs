/*
 * Links one individual to one department under a role and a link type, and copies those four ids
 * into a CORIndToDepartmentHistory row through the OnCreateLinkHistory override.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class CORIndToDepartment: LinkWithHistory<CORIndToDepartmentHistory>
    {

        [ForeignKey("Department")]
        public int DepartmentId { get; set; }

        [ForeignKey("Ind")]
        public int IndId { get; set; }

        [ForeignKey("Role")]
        public int RoleId { get; set; }

        /// <summary>
        /// LinkTypeId has no ForeignKey attribute and no navigation property, so it is kept as a
        /// plain integer column.
        /// </summary>
        public int LinkTypeId { get; set; }

        public virtual CORDepartment Department { get; set; }
        public virtual CORInd Ind { get; set; }
        public virtual SECRole Role { get; set; }

        /// <summary>
        /// Reads only the id properties and never the navigation properties, so the history gets
        /// correct values even when Department, Ind or Role are not loaded.
        /// </summary>
        protected override void OnCreateLinkHistory(CORIndToDepartmentHistory history)
        {
            history.DepartmentId = DepartmentId;
            history.IndId = IndId;
            history.RoleId = RoleId;
            history.LinkTypeId = LinkTypeId;
        }
    }

    public class CORIndToDepartmentHistory : LinkHistory
    {
        public int DepartmentId { get; set; }
        public int IndId { get; set; }
        public int RoleId { get; set; }
        public int LinkTypeId { get; set; }
    }
}
