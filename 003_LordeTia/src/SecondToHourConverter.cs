/*
 * This converter shows the whole hours in a count of seconds as two digits. Its ConvertBack writes
 * edited hours back and keeps the minutes and seconds from the second field. Convert sets that
 * field, so the two calls share state on one instance, and ConvertBack rebuilds the total from
 * whatever Convert stored last.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace LordeTia
{
    /// <summary>
    ///将以秒为单位的时间转化为类似：“01”格式表示的小时数
    /// </summary>
    public class SecondToHourConverter : IValueConverter
    {
        private int second;
        private int hour;

        public Int32 Second { get { return second; } set { second = value; } }
        public Int32 Hour
        {
            get { return hour; }
            set
            {
                hour = value;
                // Negative values are clamped to 0. There is no upper limit, so the hours can go
                // past 23.
                if (hour < 0) hour = 0;
            }
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //将数字转换为显示文本:3600-->01
            Second = (int)value;
            // For example, 3725 seconds gives 3725/3600, which is 1, shown as "01".
            Hour = Second / 3600;
            return Hour.ToString("d2");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //用户输入文本-->数字 ， "01"-->3600
            string h = (string)value;
            int H = 0;
            Int32.TryParse(h, out H);
            Hour = H;
            // For example, with second at 3725 (1h 2m 5s) and the input "03", the result is 3*3600
            // + 2*60 + 5, which is 10925.
            int mm = (second / 60) % 60;
            int ss = second % 60;
            second = Hour * 3600 + mm * 60 + ss;
            return second;
        }

    }

}
