/*
 * This converter shows the seconds part of a count of seconds as two digits. ConvertBack replaces
 * only the seconds and keeps the hours and minutes from the second field, which the last Convert
 * on the same instance stored. Text that is not a number becomes 0 seconds.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace LordeTia
{
    /// <summary>
    ///将以秒为单位的时间转化为类似：“02”格式表示的秒数
    /// </summary>
    public class SecondToSSConverter : IValueConverter
    {
        private int second;
        private int ss;

        public Int32 Second { get { return second; } set { second = value; } }
        public Int32 SS
        {
            get { return ss; }
            set
            {
                ss = value;
                if (ss < 0) ss = 0;
                // Seconds are clamped to the range 0 to 59, so typing "99" stores 59.
                if (ss > 59) ss = 59;
            }
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //将数字转换为显示文本:122-->02
            Second = (int)value;
            // For example, 122 gives 122 % 60, which is 2, shown as "02".
            SS = Second % 60;
            return SS.ToString("d2");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //用户输入文本-->数字 ， "02"-->2
            string s = (string)value;
            int S = 0;
            Int32.TryParse(s, out S);
            SS = S;
            int h = second / 3600;
            int mm = (second / 60) % 60;
            // For example, with second at 3725 and the input "30", the result is 3600 + 2*60 + 30,
            // which is 3750.
            second = h * 3600 + mm * 60 + SS;
            return second;
        }
    }
}
