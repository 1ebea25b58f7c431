/*
 * View model for site settings: a port number plus three commands assigned from outside.
 * PortNumber runs Validate only on a changed value, before storing it.
 */
using System.Windows.Input;

namespace Garlatix.AmpManager.Views
{
    public class SiteConfigViewModel : ViewModel
    {
        private int _portNumber;

        public int PortNumber
        {
            get { return _portNumber; }
            set
            {
                if (_portNumber != value)
                {
                    // If Validate throws, the assignment below never runs, so the old port stays
                    // and no change is raised.
                    Validate(value);
                    _portNumber = value;
                    OnPropertyChanged("PortNumber");
                }
            }
        }
        public ICommand RestartCommand { get; set; }
        public ICommand StartCommand { get; set; }
        public ICommand StopCommand { get; set; }

    }
}
