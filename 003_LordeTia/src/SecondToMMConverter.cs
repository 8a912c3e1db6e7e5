/*
 * This converter shows the minutes part of a count of seconds as two digits. ConvertBack replaces
 * only the minutes and keeps the hours and seconds from the second field, which the last Convert
 * on the same instance stored. Text that is not a number becomes 0 minutes.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace LordeTia
{
    /// <summary>
    ///将以秒为单位的时间转化为类似：“02”格式表示的分钟数
    /// </summary>
    public class SecondToMMConverter : IValueConverter
    {
        private int second;
        private int mm;

        public Int32 Second { get { return second; } set { second = value; } }
        public Int32 MM
        {
            get { return mm; }
            set
            {
                mm = value;
                if (mm < 0) mm = 0;
                // Minutes are clamped to the range 0 to 59, so typing "75" stores 59.
                if (mm > 59) mm = 59;
            }
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //将数字转换为显示文本:120-->02
            Second = (int)value;
            // The % 60 removes whole hours. For example, 3725 seconds gives 62 % 60, which is 2,
            // shown as "02".
            MM = (Second / 60) % 60;
            return MM.ToString("d2");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //用户输入文本-->数字 ， "02"-->120
            string mm = (string)value;
            int M = 0;
            Int32.TryParse(mm, out M);
            MM = M;
            int h = second / 3600;
            int ss = second % 60;
            // For example, with second at 3725 and the input "10", the result is 3600 + 10*60 + 5,
            // which is 4205.
            second = h * 3600 + MM * 60 + ss;
            return second;
        }

    }

}
