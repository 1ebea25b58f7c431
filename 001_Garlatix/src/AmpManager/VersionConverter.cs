using System;
using System.Globalization;
using System.Windows.Data;

namespace Garlatix.AmpManager
{
    public class VersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var version = value as Version;

            if (version == null)
            {
                return null;
            }

            if (version.Revision == 0)
            {
                return string.Format("Version {0}", version.ToString(3));
            }
            else if (version.MinorRevision <= 128)
            {
                // Alpha builds
                return string.Format("Version {0} a{1}", version.ToString(3), version.MinorRevision);
            }
            else if (version.MinorRevision > 128)
            {
                // Beta builds
                return string.Format("Version {0} b{1}", version.ToString(3), version.MinorRevision - 128);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
