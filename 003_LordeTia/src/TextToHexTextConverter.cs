/*
 * This WPF converter casts the bound value to string. Convert passes it to
 * Utility.HexStringToANSIString, and ConvertBack passes it to Utility.TextToHexString. A value
 * that is not a string throws InvalidCastException before either helper is called.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using CommTools;
using System.Globalization;
namespace LordeTia
{
    /// <summary>
    /// 将一行Text文字转换为HexTest文本输出，或者反向操作
    /// </summary>
    public class TextToHexTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string t = (string)value;
            return Utility.HexStringToANSIString(t);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string t = (string)value;
            return Utility.TextToHexString(t);
        }

    }
}
