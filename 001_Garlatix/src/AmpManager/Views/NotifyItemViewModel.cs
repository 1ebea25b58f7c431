/*
 * Holds one row of the notification list: an event type and severity fixed at construction, an
 * enabled flag, and an optional threshold. Both setters raise PropertyChanged only on a real
 * change, so assigning an equal value does not mark the presenter's page modified. Rows start
 * enabled, and the presenter then overwrites the flag from stored data.
 */
using System;

namespace Garlatix.AmpManager.Views
{
    public class NotifyItemViewModel : ViewModel, IConditionListViewItem
    {

        private bool _enabled;
        private NotifyEventLevel _level;
        private NotifyEventType _type;
        private int _threshold;
        private bool _hasThreshold;

        public bool IsEnabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        public NotifyEventLevel Level
        {
            get { return _level; }
        }
        public NotifyEventType Type
        {
            get { return _type; }
        }

        public bool HasThreshold
        {
            get { return _hasThreshold; }
        }

        public int Threadhold
        {
            get { return _threshold; }
            set
            {
                if (_threshold != value)
                {
                    _threshold = value;
                    OnPropertyChanged("Threadhold");
                }
            }
        }

        /// <summary>
        /// A row without a threshold: HasThreshold is false and the threshold is 0, which is also
        /// what gets stored for it.
        /// </summary>
        public NotifyItemViewModel(NotifyEventType type, NotifyEventLevel level)
        {
            _enabled = true;
            _type = type;
            _level = level;
            _hasThreshold = false;
            _threshold = 0;
        }

        public NotifyItemViewModel(NotifyEventType type, NotifyEventLevel level, int threshold)
        {
            _enabled = true;
            _type = type;
            _level = level;
            _threshold = threshold;
            _hasThreshold = true;
        }
    }
}
