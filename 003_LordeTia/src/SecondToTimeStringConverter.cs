/*
 * This converter turns a count of seconds into "hh:mm:ss" text, and turns edited text back into
 * seconds. Convert splits the count into hours, minutes and seconds. ConvertBack splits the text
 * on colons and adds up the parts. Each call also saves its input and output in Second and
 * TimeString.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;


namespace LordeTia
{
    /// <summary>
    /// 将以秒为单位的时间转化为类似：“hh:mm:ss”格式
    /// </summary>
    public class SecondToTimeStringConverter : IValueConverter
    {
        private int second;
        private string timestring;

        public Int32 Second { get { return second; } set { second = value; } }
        public string TimeString { get { return timestring; } set { timestring = value; } }


        private string SecondToTimeString(int second)
        {
            // Hours are not wrapped at 24. For example, 90000 seconds formats as "25:00:00".
            int h = second / 3600;
            int m = (second / 60) % 60;
            int s = second % 60;
            string t = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
            return t;
        }
        private int TimeStringToSecond(string hhmmss)
        {
            //解析文字时间，可能是hh:mm:ss,或mm:ss，或ss
            int h = 0;
            int m = 0;
            int s = 0;
            // Both the ASCII colon and the full-width colon are split on. One part is read as
            // seconds, two as mm:ss, and three or more as hh:mm:ss, with parts after the third
            // ignored. A part that fails TryParse counts as 0.
            string[] hms = hhmmss.Split(new char[] { ':', '：' });
            if (hms.Length == 1)
            {
                int.TryParse(hms[0], out s);
            }
            else if (hms.Length == 2)
            {
                int.TryParse(hms[0], out m);
                int.TryParse(hms[1], out s);
            }
            else if (hms.Length > 2)  //有双层冒号的情况74:31:25，超出3600*24，就不管了...
            {
                int.TryParse(hms[0], out h);
                int.TryParse(hms[1], out m);
                int.TryParse(hms[2], out s);
            }
            // The minutes and seconds are not range-checked. "1:90" gives 150, and "74:31:25"
            // gives 74*3600 + 31*60 + 25, which is 268285.
            int secondLong = h * 3600 + m * 60 + s;
            return secondLong;
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //将数字转换为显示文本:3600-->01:00:00
            Second = (int)value;
            TimeString = SecondToTimeString(second);
            return TimeString;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //用户输入文本-->数字 ， "01:00"-->60
            TimeString = (string)value;
            Second = TimeStringToSecond(TimeString);
            return Second;
        }
    }

}
