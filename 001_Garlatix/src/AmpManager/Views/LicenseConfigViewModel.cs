/*
 * Holds the licence page's bindable state in six fields. Each field is exposed by a property whose
 * setter stores the new value and calls OnPropertyChanged with that property's name. The setter
 * only does this when the value differs from the stored one. Repeated assignments of the same
 * value therefore cause no binding refresh.
 */
namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// The licence page: the key typed by the user, and the host licence's holder and expiry shown
    /// read-only.
    /// </summary>
    public class LicenseConfigViewModel : ViewModel
    {
        private string _licenseKey;
        private string _company;
        private string _name;
        private string _address;
        private string _expireDate;
        private bool _isExpired;

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                // String != compares by value, so assigning an equal string, or null over null,
                // raises nothing. Replacing null with an empty string does count as a change.
                if (_licenseKey != value)
                {
                    _licenseKey = value;
                    OnPropertyChanged(nameof(LicenseKey));
                }
            }
        }

        public string Company
        {
            get { return _company; }
            set
            {
                if (_company != value)
                {
                    _company = value;
                    OnPropertyChanged(nameof(Company));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    OnPropertyChanged(nameof(Address));
                }
            }
        }

        public string ExpireDate
        {
            get { return _expireDate; }
            set
            {
                // The expiry is kept as a string and shown as given. Nothing here parses or
                // formats it as a date.
                if (_expireDate != value)
                {
                    _expireDate = value;
                    OnPropertyChanged(nameof(ExpireDate));
                }
            }
        }

        public bool IsExpired
        {
            get { return _isExpired; }
            set
            {
                // IsExpired is set separately from ExpireDate, and nothing here derives one from
                // the other. Whoever fills the page has to keep the two consistent.
                if (_isExpired != value)
                {
                    _isExpired = value;
                    OnPropertyChanged(nameof(IsExpired));
                }
            }
        }
    }
}
