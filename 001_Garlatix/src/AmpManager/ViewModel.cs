using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// Base of the view models: change notice and per-property validators. A validator throws
    /// ArgumentException for a value it refuses, and Validate lets it through to the caller.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private Dictionary<string, Action<object>> _validators = new Dictionary<string, Action<object>>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SetValidator(string propertyName, Action<object> validator)
        {
            _validators[propertyName] = validator;
        }

        protected void Validate(object value, [CallerMemberName] string propertyName = null)
        {
            Action<object> validator;
            if (propertyName != null && _validators.TryGetValue(propertyName, out validator))
            {
                validator(value);
            }
        }
    }
}
