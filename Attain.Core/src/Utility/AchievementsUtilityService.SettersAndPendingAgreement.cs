/*
 * Part of the achievements utility service that changes single fields of an achievement, works out
 * approval visibility and permission flags on item models, and turns achievement history rows into
 * activity entries. Setters load the row by id, throw AttainException when it is missing, write
 * the field and save straight away. Their Async variants only wrap the synchronous call in a
 * completed task. The outer effort and incentive methods add logging and timing around an inner
 * method that does its own checks, so the inner method can also be called directly.
 * ProcessPendingAgreementFull drives the approval logic: for pending items it runs the basic flag
 * rules and then the note step when both status and item type require a note.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        #region History

        /// <summary>
        /// Keeps each history row whose predecessor in the filtered sequence satisfies
        /// compare(previous, current), and returns those rows' HistoryIds. The where filter runs
        /// first, so "previous" means previous after filtering. The first row never has a
        /// predecessor, so it is only kept when compare is null, and then every row is kept.
        /// Example: rows h1, h2, h3 where only compare(h1, h2) is true gives [h2.HistoryId].
        /// </summary>
        private List<int> ConvertAchHistoryToActivity( List<CoreItemActivityItemModel> activities, List<CORAchHistory> histories
            , Func<CORAchHistory, CORAchHistory, bool> compare, Func<CORAchHistory, ActivityAction> action, Func<List<CORAchHistory>, IEnumerable<CORAchHistory>>? where = null, bool hide = false
        )
        {
            // Holds the row from the previous iteration; it is updated whether or not the current
            // row was kept.
            CORAchHistory? a = null;
            List<CORAchHistory> list = [];

            foreach ( var h in where == null ? histories : where( histories ) )
            {
                if ( compare == null || ( a != null && compare( a, h ) ) )
                {
                    list.Add( h );
                }

                a = h;
            }

            var ids = list.Select( x => x.HistoryId ).ToList();

            // With hide set, the matched ids are still returned but no activity entries are added
            // to the caller's list.
            if ( !hide )
            {
                foreach ( var h in list )
                {
                    // One activity entry is added per matched row, naming the account that
                    // modified it and when.
                    activities.Add( new CoreItemActivityItemModel()
                    {
                        Subject = ActivitySubject.Achievement, Action = action( h ),
                        PrimaryData = Db.GetIndNameByAccId( h.ModifiedBy ), ModifiedAt = h.ModifiedAt
                    } );
                }
            }

            return ids;
        }

        #endregion History

        #region Properties

        #region Setters

        public async Task<bool> ConfirmAsync( int id, bool confirmed )
        {
            return await Task.FromResult( Confirm( id, confirmed ) );
        }

        /// <summary>
        /// Returns the flag as stored after saving. An unknown id throws before anything is saved
        /// or the timing is traced.
        /// </summary>
        public bool Confirm( int id, bool confirmed )
        {
            Log.Info( $"Requested to set confirmation on an achievement (ID:{id})." );

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // The agreement feature is only validated when the caller passes false; passing true
            // skips the check.
            if ( !confirmed )
            {
                AccountContext.Service.ValidateFeature( (int)FeatureType.AgreementEnabled );
            }

            var ach = Db.Set<CORAch>().SingleOrDefault( a => a.Id == id )
                ?? throw new AttainException( $"Achievement #{id} not found." );

            ach.Confirm = !confirmed;

            Db.Set<CORAch>().Update( ach );
            Db.SaveChanges();

            var result = ach.Confirm;

            sw.Stop();

            Log.TraceApi( GetType().Name, Utils.GetMethodName(), sw.Elapsed );

            return result;
        }

        public async Task<StaItemModel?> UpdateReviewStatusAsync( int achId, int? rStatusId )
        {
            return await Task.FromResult( UpdateReviewStatus( achId, rStatusId ) );
        }

        /// <summary>
        /// Sets or clears the review status of an achievement and returns the new status as an item
        /// model, or null when it was cleared.
        /// </summary>
        public StaItemModel? UpdateReviewStatus( int achId, int? rStatusId )
        {
            Log.Info( $"Requested to set review status (ID:{rStatusId?.ToString() ?? "none"}) on an achievement (ID:{achId})." );

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var ach = Db.Set<CORAch>().SingleOrDefault( a => a.Id == achId )
                ?? throw new AttainException( $"Achievement #{achId} not found." );

            // A null rStatusId skips the lookup and leaves rs null. A non-null id that matches no
            // status throws here, before the achievement is changed.
            var rs = ( rStatusId == null ? null : Db.Set<REFStatus>().SingleOrDefault( s => s.Id == (int)rStatusId ) )
                ?? ( rStatusId == null ? null : throw new AttainException( $"Review status #{rStatusId} not found." ) );

            // The id is stored as given, so null clears the review status.
            ach.ReviewStatusId = rStatusId;

            Db.Set<CORAch>().Update( ach );
            Db.SaveChanges();

            sw.Stop();

            Log.TraceApi( GetType().Name, Utils.GetMethodName(), sw.Elapsed );

            return rs?.ToItemModel();
        }

        public async Task<bool> SetOwnerEffortAsync( OwnerEffortModel effort )
        {
            return await Task.FromResult( SetAchievementOwnerEffort( effort ) );
        }

        /// <summary>
        /// Checks edit permission before the inner call so that a refusal is still timed and
        /// traced, then delegates to SetOwnerEffort, which repeats the check.
        /// </summary>
        public bool SetAchievementOwnerEffort( OwnerEffortModel effort )
        {
            ArgumentNullException.ThrowIfNull( effort, nameof( effort ) );

            Log.Info( $"Requested setting of owner's effort for an achievement (ID:{effort.AchievementId})." );

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Security settings are looked up for the achievement id under the "ach" item key.
            var ss = Utility.Security.GetSecuritySettings( effort.AchievementId, "ach" );

            if ( !ss.CanEditAchievement )
            {
                sw.Stop();
                Log.TraceApi( Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed );
                throw new AttainException( "Missing permission to update achievement's effort." );
            }

            var result = SetOwnerEffort( effort );

            sw.Stop();
            Log.TraceApi( Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed );

            return result;
        }

        /// <summary>
        /// Returns false when the individual has no owner link to the achievement; both effort
        /// bounds are then left untouched.
        /// </summary>
        public bool SetOwnerEffort( OwnerEffortModel effort )
        {
            ArgumentNullException.ThrowIfNull( effort, nameof( effort ) );

            var ss = Utility.Security.GetSecuritySettings( effort.AchievementId, "ach" );

            if ( !ss.CanEditAchievement )
            {
                throw new AttainException( "Missing permission to set achievement's effort." );
            }

            // Validate model.
            effort.Validate();

            // Only the first link row for this achievement and individual pair is updated.
            var owner = Db.Set<CORAchToInd>().FirstOrDefault( x => x.AchId == effort.AchievementId && x.IndId == effort.IndividualId );

            if ( owner != null )
            {
                owner.MinEffort = effort.MinEffort;
                owner.MaxEffort = effort.MaxEffort;
                Db.SaveChanges();
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> SetOwnerIncentiveAsync( OwnerIncentiveModel incentive )
        {
            return await Task.FromResult( SetAchievementOwnerIncentive( incentive ) );
        }

        /// <summary>
        /// Same shape as SetAchievementOwnerEffort: edit permission is checked and traced here
        /// before SetOwnerIncentive runs its own check.
        /// </summary>
        public bool SetAchievementOwnerIncentive( OwnerIncentiveModel incentive )
        {
            ArgumentNullException.ThrowIfNull( incentive, nameof( incentive ) );

            Log.Info( $"Requested setting of owner's incentive for an achievement (ID:{incentive.AchievementId})." );

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var ss = Utility.Security.GetSecuritySettings( incentive.AchievementId, "ach" );

            if ( !ss.CanEditAchievement )
            {
                sw.Stop();
                Log.TraceApi( Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed );
                throw new AttainException( "Missing permission to update achievement's incentive." );
            }

            var result = SetOwnerIncentive( incentive );

            sw.Stop();
            Log.TraceApi( Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed );

            return result;
        }

        public bool SetOwnerIncentive( OwnerIncentiveModel incentive )
        {
            ArgumentNullException.ThrowIfNull( incentive, nameof( incentive ) );

            var context = AccountContext.Current;
            var ss = Utility.Security.GetSecuritySettings( incentive.AchievementId, "ach" );

            // Setting an incentive requires the current account to be an admin, whatever the
            // per-achievement settings say.
            if ( !context.IsAdmin )
            {
                throw new AttainException( "Missing permission to set achievement's effort." );
            }

            // Validate model.
            incentive.Validate();

            // Returns false without saving when no owner link exists for the pair.
            var owner = Db.Set<CORAchToInd>().FirstOrDefault( x => x.AchId == incentive.AchievementId && x.IndId == incentive.IndividualId );

            if ( owner != null )
            {
                owner.Incentive = incentive.Incentive;
                Db.SaveChanges();
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Setters

        #region Pending Approval

        /// <summary>
        /// Sets CanAgree and CanSee on the item's agreement in place.
        /// </summary>
        public void ProcessPendingAgreementBasic( CoreItemModel item, ICollection<int> reportsIds, int accIndId, bool accHasParent, bool accIsAdmin )
        {
            ArgumentNullException.ThrowIfNull( item, nameof( item ) );
            ArgumentNullException.ThrowIfNull( item.Agreement, nameof( item.Agreement ) );

            // && binds tighter than ||, so admins can always agree. Anyone else needs an owner
            // among their reports and must either not own the item or have no parent. Example:
            // accIndId 7, owners {7}, reports {7}, has parent gives false, because the account
            // would be agreeing to its own item.
            item.Agreement.CanAgree = accIsAdmin || item.OwnerIndIds.Any( x => reportsIds.Contains( x ) ) && ( !item.OwnerIndIds.Contains( accIndId ) || !accHasParent );
            // CanSee starts true only for an owner who has a parent.
            item.Agreement.CanSee = accHasParent && item.OwnerIndIds.Contains( accIndId );

            // if the approval should be hidden
            if (item.Agreement.HideApproval)
            {
                // Hiding wins over both computed flags.
                item.Agreement.CanAgree = false;
                item.Agreement.CanSee = false;
            }

            // if the approval is public
            if ( !item.Agreement.HideApproval && ( item.Agreement.Approve == ApproveStatus.Undetermined ) ) // Again, Simply have no ApproveStatus here
            {
                // Runs after the hide step, so it can only raise CanSee on items that are not
                // hidden and whose approval is still undetermined.
                item.Agreement.CanSee = true;
            }
        }

        /// <summary>
        /// Mutates the given item and returns the same instance.
        /// </summary>
        public CoreItemModel ProcessPendingAgreementFull( CoreItemModel item, ICollection<int> reportsIds, int accIndId, bool accHasParent, bool accIsAdmin )
        {
            ArgumentNullException.ThrowIfNull( item, nameof( item ) );
            ArgumentNullException.ThrowIfNull( item.Agreement, nameof( item.Agreement ) );
            ArgumentNullException.ThrowIfNull( item.Status, nameof( item.Status ) );

            // if the approval is still pending
            if ( item.Agreement.Pending )
            {
                // sets the initial conditions for requiring approval of the item
                ProcessPendingAgreementBasic( item, reportsIds, accIndId, accHasParent, accIsAdmin );

                // further tests whether we must *additionally* leave a note
                if ( item.Status.ReqAgreeNote && item.ItemType.ReqAgreeNote )
                {
                    // Runs after the basic rules, so a hidden approval stays cleared even when a
                    // note is required.
                    ProcessPendingAgreementWithNote( item );
                }
            }
            else
            {
                // *if* the approval is public
                if ( !item.Agreement.HideApproval && ( item.Agreement.Approve == ApproveStatus.Undetermined ) ) // Again, Simply have no ApproveStatus here
                {
                    // For items not pending, CanSee is only raised here and never lowered. Without
                    // this step it keeps whatever value the model already held.
                    item.Agreement.CanSee = true;
                }

                // Uses the same rule as the basic step, but HideApproval does not clear it on this
                // path.
                item.Agreement.CanAgree = accIsAdmin || item.OwnerIndIds.Any( x => reportsIds.Contains( x ) ) && ( !item.OwnerIndIds.Contains( accIndId ) || !accHasParent );
            }

            return item;
        }

        /// <summary>
        /// Clears both flags when the approval is hidden. The CacheAchItemModel overload below
        /// applies the same rule.
        /// </summary>
        public void ProcessPendingAgreementWithNote( CoreItemModel item )
        {
            ArgumentNullException.ThrowIfNull( item, nameof( item ) );
            ArgumentNullException.ThrowIfNull( item.Agreement, nameof( item.Agreement ) );
            ArgumentNullException.ThrowIfNull( item.Status, nameof( item.Status ) );

            var achId = item.Id;
            // attempts to find the approval modification of the item, the latest one before pending approval
            var approveWithNote = Db.Set<CORAchHistory>().Where( x => x.Id == achId ).OrderByDescending( x => x.HistoryId ).Skip( 1 ).Where( x => x.Agree ).FirstOrDefault();

            // Status is null-checked above even though only the agreement flags are changed here.
            if ( item.Agreement.HideApproval )
            {
                item.Agreement.CanAgree = false;
                item.Agreement.CanSee = false;
            }
        }

        public void ProcessPendingAgreementWithNote( CacheAchItemModel item )
        {
            ArgumentNullException.ThrowIfNull( item, nameof( item ) );
            ArgumentNullException.ThrowIfNull( item.Agreement, nameof( item.Agreement ) );
            ArgumentNullException.ThrowIfNull( item.Status, nameof( item.Status ) );

            var achId = item.Id;
            // attempts to find the approval modification of the item, the latest one before pending approval
            var approveWithNote = Db.Set<CORAchHistory>().Where( x => x.Id == achId ).OrderByDescending( x => x.HistoryId ).Skip( 1 ).Where( x => x.Agree ).FirstOrDefault();

            if ( item.Agreement.HideApproval )
            {
                item.Agreement.CanAgree = false;
                item.Agreement.CanSee = false;
            }
        }

        /// <summary>
        /// Loads the achievement with its status, item type (each with its subject), review status
        /// and suggestion links. Single throws unless exactly one row has the id.
        /// </summary>
        private CORAch LoadAchWithNavigations( int achId )
        {
            return Db.Set<CORAch>().Include( x => x.Status ).ThenInclude( x => x.Subject ).Include( x => x.ItemType ).ThenInclude( x => x.Subject )
                .Include( x => x.ReviewStatus ).Include( x => x.AchToSuggestion ).ThenInclude( x => x.Suggestion ).Where( x => x.Id == achId ).Single();
        }

        #endregion Pending Approval

        /// <summary>
        /// Runs GetApprovalData synchronously on the calling thread and returns its result as a
        /// completed task.
        /// </summary>
        public async Task<IList<PendingAgreementItemModel>> GetApprovalDataAsync( int achId, bool showOnlyPending = false )
        {
            return await Task.FromResult( GetApprovalData( achId, showOnlyPending ) );
        }

        #endregion Properties
    }
}
