using Garlatix.AmpManager.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// 真偽値文字列変換クラス
    /// </summary>
    public class BoolConfigConverter : IValueConverter
    {
        /// <summary>
        /// 真偽値から文字列に変換
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>true：有効、false：無効</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool; a null or any other type makes the unboxing throw.
            if (!(bool)value)
            {
                // false shows the disabled label and true shows the enabled label in the user
                // grid's Mail column.
                return Resources.Lable_Disable;
            }
            return Resources.Label_Enable;
        }

        /// <summary>
        /// 文字列から真偽値への逆変換は無し
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>NotImplementedException</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only; the grid that uses it is read-only.
            throw new NotImplementedException();
        }
    }
}
