/*
 * A cached summary of an Ach item that reports its own changes. The setters for Status, Title,
 * ItemType, StartDate, EndDate and Complete store the value and call OnPropertyChanged. That
 * raises PropertyChanged for the property and, on the first change only, sets IsModelChanged and
 * raises a notice for it as well. The other properties are plain auto-properties and mark nothing.
 * IResetModelChanged.Reset clears the flag so the next tracked change raises it again. Overdue is
 * recomputed from Status and EndDate on every read.
 */
using Attain.Contract.Enums;
using System.ComponentModel;

namespace Attain.Contract.Models
{
    /// <summary>
    /// Basic data for an Achievement
    /// </summary>
    public class CacheAchItemModel : CacheItemModel, IResetModelChanged
    {
        /// <summary>
        /// Backing fields for the tracked properties. Writing them directly bypasses the setters,
        /// so no change event fires and IsModelChanged is left as it was.
        /// </summary>
        private StaItemModel _status;
        private string _title;
        private TypItemModel _itemType;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private int? _complete;

        /// <summary>
        /// Id, AccountUID, PrimaryInds, Agreement, Confirm, Priority and both counts are
        /// auto-properties, so writing them does not mark the model changed.
        /// </summary>
        public int Id { get; set; }
        public int AccountUID { get; set; }
        public StaItemModel Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                // Fires on every assignment, even when the new value equals the old one, and so
                // still marks the model changed.
                OnPropertyChanged(nameof(Status));
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public TypItemModel ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                _itemType = value;
                OnPropertyChanged(nameof(ItemType));
            }
        }

        /// <summary>
        /// Will contain zero, one, or many
        /// that are linked as "Collaborates With"
        /// </summary>
        public IList<IndWithInfoModel> PrimaryInds { get; set; }
        public AgreementInfoModel Agreement { get; set; }
        /// <summary>
        /// Set to TRUE if the achievements has not been viewed
        /// or modified since it has been completed.
        /// </summary>
        public bool Confirm { get; set; }
        public int SuggestionCount { get; set; }
        public int NotificationCount { get; set; }


        public DateTime? StartDate { get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }
        public int? Complete
        {
            get
            {
                return _complete;
            }
            set
            {
                _complete = value;
                OnPropertyChanged(nameof(Complete));
            }
        }
        /// <summary>
        /// Priority represented by an int
        /// where zero is undefined, one is HIGH,
        /// two LOW and MEDIUM the default when not priority
        /// is associated with this achievement.
        /// </summary>
        public int? Priority { get; set; }
        public bool Overdue
        {
            get
            {
                // A null Status counts as active through ?? true, so an item with no status can
                // still be overdue. An inactive status always gives false.
                if(Status?.Active ?? true)
                {
                    // With no EndDate the item is never overdue.
                    if(EndDate.HasValue)
                    {
                        // Compares against today's UTC date at midnight. An EndDate of yesterday
                        // at 23:00 is overdue, but any time today is not. DateTime comparison
                        // ignores Kind, so EndDate is compared by its raw value.
                        return EndDate.Value < DateTime.UtcNow.Date;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Private setter, so only OnPropertyChanged and Reset change it.
        /// </summary>
        public bool IsModelChanged { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The property notice goes first, so on a first change handlers see the property event
            // before the IsModelChanged event.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // The flag notice fires once per cycle; later changes raise only their own property
            // event until Reset.
            if (IsModelChanged == false)
            {
                IsModelChanged = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModelChanged)));
            }
        }

        /// <summary>
        /// Raises a property notice without touching IsModelChanged.
        /// </summary>
        protected void OnHelperPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reached only through an IResetModelChanged reference. It raises the flag notice even
        /// when the flag was already false.
        /// </summary>
        void IResetModelChanged.Reset()
        {
            IsModelChanged = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModelChanged)));
        }
    }
}
