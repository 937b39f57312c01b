/*
 * Declares the fixed secondary filter options for achievements and individuals, each exported
 * under its option interface so the whole set can be collected. Every constructor copies the
 * class's static id from SecondaryFilterId into Id, sets the display title and assigns a Section
 * number that groups the options: 1 for the overall options, 2 for the deliverable one, 3 for the
 * two indicator options, 4 for the notification options that also carry a NotificationRef, and 100
 * for the single individuals option.
 */
using Attain.Contract;
using Attain.Core.Contract.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.SecondaryFilters
{
	//Overall
	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchOverdueFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		/// <summary>
		/// StaticId lets other code name this filter's id without creating an instance; the
		/// constructor copies it into Id.
		/// </summary>
		public static int StaticId = SecondaryFilterId.AchOverdue;
		public AchOverdueFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "Overdue Achievements";
			Section = 1;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNoAchLinkedAboveFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNoAchLinkedAbove;
		public AchNoAchLinkedAboveFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "No Achievements Linked Above";
			Section = 1;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNoAchLinkedBelowFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNoAchLinkedBelow;
		public AchNoAchLinkedBelowFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "No Achievements Linked Below";
			Section = 1;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNoEndDateFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNoEndDate;
		public AchNoEndDateFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "No End Date";
			Section = 1;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNoStartDateFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNoStartDate;
		public AchNoStartDateFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "No Start Date";
			Section = 1;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNotifyNewAchUpdatesOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNotifyNewAchUpdates;
		/// <summary>
		/// Only the Section 4 notification options carry a NotificationRef, a static string linking
		/// the option to a kind of notification.
		/// </summary>
		public static string NotificationRef = "ach-updated";
		public AchNotifyNewAchUpdatesOption()
		{
			Id = StaticId;
			Title = "New Achievement Updates";
			Section = 4;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNotifyNewNotesCreatedOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNotifyNewNoteCreates;
		/// <summary>
		/// Same pattern as the update option, with its own notification reference.
		/// </summary>
		public static string NotificationRef = "note-added";
		public AchNotifyNewNotesCreatedOption()
		{
			Id = StaticId;
			Title = "Notes Created";
			Section = 4;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNotifyRecentNoteUpdatesOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchNotifyRecentNoteUpdates;
		/// <summary>
		/// The third notification option; the three differ only in id, title and reference.
		/// </summary>
		public static string NotificationRef = "note-updated";
		public AchNotifyRecentNoteUpdatesOption()
		{
			Id = StaticId;
			Title = "Notes Updated";
			Section = 4;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNoDeliverableFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		/// <summary>
		/// The only option in Section 2.
		/// </summary>
		public static int StaticId = SecondaryFilterId.AchNoDeliverable;
		public AchNoDeliverableFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "No Deliverable";
			Section = 2;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchNoFutureExpectedIndicatorsFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		/// <summary>
		/// Sections 3 holds this option and the overdue indicators option.
		/// </summary>
		public static int StaticId = SecondaryFilterId.AchNoFutureExpectedIndicators;
		public AchNoFutureExpectedIndicatorsFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "No Future Expected Indicators";
			Section = 3;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class AchOverdueIndicatorsFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchOverdueIndicators;
		public AchOverdueIndicatorsFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "Overdue Indicators";
			Section = 3;
		}
	}

	/// <summary>
	/// The only option exported under the individuals interface and derived from the individuals
	/// base class.
	/// </summary>
	[Export(typeof(IFilterSecondaryIndividualsOption))]
	public class IndNoActiveAchievementsFilterSecondaryOptions : FilterSecondaryIndividualsOptionBase
	{
		public static int StaticId = SecondaryFilterId.IndNoActiveAchievements;
		public IndNoActiveAchievementsFilterSecondaryOptions()
		{
			Id = StaticId;
			Title = "No Open Achievements";
			// Section 100 keeps the individuals option apart from every achievement section.
			Section = 100;
		}
	}

	/// <summary>
	/// Despite the class name lacking the Ach prefix, this and the two pending options below are
	/// achievement options in Section 1.
	/// </summary>
	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class PendingApprovalsFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchPendingApprovals;
		public PendingApprovalsFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "Pending Approvals";
			Section = 1;
		}
	}

	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class PendingConfirmationsFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchPendingConfirmations;
		public PendingConfirmationsFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "Pending Confirmations";
			Section = 1;
		}
	}

	/// <summary>
	/// Like the other pending options, it takes its id from SecondaryFilterId and sits in Section
	/// 1.
	/// </summary>
	[Export(typeof(IFilterSecondaryAchievementsOption))]
	public class PendingFirstTimeApprovalFilterSecondaryOption : FilterSecondaryAchievementsOptionBase
	{
		public static int StaticId = SecondaryFilterId.AchPendingFirstTimeApproval;
		public PendingFirstTimeApprovalFilterSecondaryOption()
		{
			Id = StaticId;
			Title = "Pending First Time Approval";
			Section = 1;
		}
	}

}
