using System.ComponentModel;

namespace Attain.Contract.Models
{
    /// <summary>
    /// Basic data for an Indivdual across all categories
    /// </summary>
    public class CacheIndItemModel : CacheItemModel, IResetModelChanged
    {
        private string _title;
        private StaItemModel _status;
        private TypItemModel _itemType;
        private bool _active;

        public int Id { get; set; }
        public int AccountUID { get; set; }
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
        public StaItemModel Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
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
        /// that are linked as "Contact"
        /// Will only contain data if Person is not active.
        /// </summary>
        public IList<IndWithInfoModel> PrimaryInds { get; set; }

        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
                OnPropertyChanged(nameof(Active));
            }
        }
        /// <summary>
        /// If linked to account, what is the account level
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// When System was already linked using org_ind, keeps the ID
        /// </summary>
        public int? LinkedAccountId { get; set; }

        public bool LinkedAccountActive { get; set; }


        public bool IsModelChanged { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (IsModelChanged == false)
            {
                IsModelChanged = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModelChanged)));
            }
        }

        protected void OnHelperPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void IResetModelChanged.Reset()
        {
            IsModelChanged = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModelChanged)));
        }
    }
}
