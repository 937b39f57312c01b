/*
 * Describes a support category that data-bound views can watch for selection changes.
 */
using System.ComponentModel;

namespace Attain.Contract.Models
{
    public class SupportCategoryModel : INotifyPropertyChanged
    {
        private bool _selected;

        public int Id { get; set; }

        public string Title { get; set; }

        public string InternalId { get; set; }

        public bool Selected
        {
            get => _selected;
            set
            {
                // Every assignment raises PropertyChanged, even when the value is unchanged. Id,
                // Title and InternalId raise nothing.
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
