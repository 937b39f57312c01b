/*
 * One imported individual row: row id, optional account and individual ids, contact and name
 * fields, its own and its manager's internal ids, and visibility text. It also holds the mode, the
 * status and the collected errors, plus two authorization flags that Unauthorized combines.
 */
using Attain.Contract.Enums;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class EtlIndividualModel
    {
        public int RowId {  get; set; }
        public int? AccountId { get; set; }
        public int? IndId { get; set; }
        public string Email { get; set; }
        public string Login { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string InternalId { get; set; }
        /// <summary>
        /// Refers to the manager by internal id, not by a numeric id.
        /// </summary>
        public string ManagerInternalId { get; set; }
        public string Visible { get; set; }
        public EtlMode Mode { get; set; }
        public EtlStatus Status { get; set; }
        public List<EtlErrorType> Errors { get; set; }
        public bool UnauthorizedEmail { get; set; }
        public bool UnauthorizedHierarchy { get; set; }
        /// <summary>
        /// True when either flag is set; UnauthorizedEmail false with UnauthorizedHierarchy true
        /// gives true, and only both false gives false.
        /// </summary>
        public bool Unauthorized
        {
            get
            {
                return this.UnauthorizedEmail || this.UnauthorizedHierarchy;
            }
        }

        /// <summary>
        /// Errors starts empty, so validation can add error types without a null check.
        /// </summary>
        public EtlIndividualModel()
        {
            this.Errors = new List<EtlErrorType>();
        }
    }
}
