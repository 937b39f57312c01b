/*
 * Links an account to a notification and carries four flags on the link itself. The history
 * override copies both keys and every flag into CORAccountToNotificationHistory, so a snapshot
 * records the flag state at the moment it is taken.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAccountToNotification : LinkWithHistory<CORAccountToNotificationHistory> {
		[ForeignKey("Notification")]
		public int NotificationId { get; set; }
		[ForeignKey("Account")]
		public int AccountId { get; set; }
		//Defining-navigation-property
		public virtual SYSNotify Notification { get; set; }
		public virtual CORAccount Account { get; set; }

		/// <summary>
		/// These flags sit on the link rather than on the notification, so each account keeps its
		/// own Read, Dismissed, Flagged and Hidden values for the same notification.
		/// </summary>
		public bool Read { get; set; }
		public bool Dismissed { get; set; }
		public bool Flagged { get; set; }
		public bool Hidden { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAccountToNotificationHistory history) {
			history.NotificationId = NotificationId;
			history.AccountId = AccountId;
			history.Read = Read;
			history.Dismissed = Dismissed;
			history.Flagged = Flagged;
			history.Hidden = Hidden;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORAccountToNotificationHistory : LinkHistory {
		public int NotificationId { get; set; }
		public int AccountId { get; set; }
		public bool Read { get; set; }
		public bool Dismissed { get; set; }
		public bool Flagged { get; set; }
		public bool Hidden { get; set; }
	}
}
