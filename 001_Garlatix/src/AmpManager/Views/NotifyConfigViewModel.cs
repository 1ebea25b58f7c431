/*
 * Holds the notification settings. The items are wrapped in a CollectionViewSource and grouped by
 * Level through NotifyLevelStringConverter. A master check state is derived from every item and
 * pushed to every item. The log-retention fields are exposed with change notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace Garlatix.AmpManager.Views
{
    public class NotifyConfigViewModel : ViewModel
    {
        private CollectionViewSource _viewSource;

        public CollectionViewSource ItemsSource {
            get { return _viewSource; }
        }
        
        /// <summary>
        /// Returns the collection the view source was built over, or null if Source is replaced
        /// with another type.
        /// </summary>
        public ObservableCollection<NotifyItemViewModel> Items {
            get { return _viewSource.Source as ObservableCollection<NotifyItemViewModel>; }
        }
        
        public ICommand NumericUpDown { get; set; }

        private bool _doSaveLog;
        public bool DoSaveLog
        {
            get { return _doSaveLog; }
            set {
                if (_doSaveLog!=value) {
                    _doSaveLog = value;
                    OnPropertyChanged(@"DoSaveLog");
                }
            }
        }

        private int _days;
        public int SaveDays
        {
            get { return _days; }
            set {
                if (_days != value) {
                    // The base Validate runs for SaveDays only while logging is on, so setting
                    // DoSaveLog before SaveDays decides whether the value is checked.
                    if (_doSaveLog) {
                        Validate(value, "SaveDays");
                    }

                    _days = value;
                    OnPropertyChanged(@"SaveDays");
                }
            }
        }

        public bool IsMasterChecked
        {
            // True only when every item is enabled; an empty list also gives true.
            get {
                return Items.All(notify => notify.IsEnabled);
            }
            set {
                // Sets each item in parallel, then raises a single notification for the master
                // state.
                Parallel.ForEach(Items, notify => {
                    notify.IsEnabled = value;
                });

                OnPropertyChanged("IsMasterChecked");
            }
        }

        #region Constructor.

        public NotifyConfigViewModel(List<NotifyItemViewModel> list)
        {
            _viewSource = new CollectionViewSource() {
                Source = new ObservableCollection<NotifyItemViewModel>(list)
            };

            PropertyGroupDescription description = new PropertyGroupDescription(@"Level", new NotifyLevelStringConverter());
            _viewSource.GroupDescriptions.Add(description);
        }

        #endregion

        /// <summary>
        /// Nothing in this class listens to item changes, so callers use this method to re-raise
        /// IsMasterChecked after changing a single item.
        /// </summary>
        public void UpdateCheckStatus()
        {
            OnPropertyChanged("IsMasterChecked");
        }
    }
}
