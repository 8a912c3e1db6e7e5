/*
 * This WPF binding converter turns a millisecond count into "MM:SS.mmm" text and turns such text
 * back into a count. Convert formats an int. ConvertBack splits the text on colons and a dot, then
 * adds the parts up. Each call also saves its result in Time or in Ms.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace LordeTia
{
    /// <summary>
    /// 将以毫秒为单位的时间转化为类似：“MM:SS.mmm”格式
    /// </summary>
    public class MsToMMSSmmmConverter : IValueConverter
    {
        private int ms;
        private string time;

        public Int32 Ms { get { return ms; } set { ms = value; } }
        public string Time { get { return time; } set { time = value; } }

        private string MsToTimeStringMMSSmmm(int ms)
        {
            // Minutes do not wrap into hours. For example, 3725000 ms gives m=62, s=5 and mm=0,
            // which formats as "62:05.000".
            int m = ms / 60000;
            int s = (ms / 1000) % 60;
            int mm = ms % 1000;
            string t = string.Format("{0:00}:{1:00}.{2:000}", m, s, mm);
            return t;
        }

        /// <summary>
        /// 计算MMSSmmm格式的时间字符，转化为毫秒，2到3位数字表示毫秒(位数不足前面补零)
        /// </summary>
        private int MMSSmmmStringToMs(string mmssmmm)
        {
            // Both the ASCII colon and the full-width colon are split on. One part is read as
            // seconds, two parts as minutes plus seconds, and three or more as hours, minutes and
            // seconds, with any further parts ignored.
            string[] ss = mmssmmm.Split(new char[] { ':', '：' });
            if (ss.Length == 1)
            {
                //只有ss数字字符串
                return SSmmmStringToMs(ss[0]);
            }
            else if (ss.Length == 2)
            {
                int m = 0;
                // If TryParse fails, it sets m to 0, so a part that is not a number counts as zero
                // and no exception is thrown.
                int.TryParse(ss[0], out m);
                // For example, "01:30.250" gives 1*60000 + 30*1000 + 250, which is 90250.
                return m * 60000 + SSmmmStringToMs(ss[1]);
            }
            else
            {
                int h = 0;
                int.TryParse(ss[0], out h);
                int m = 0;
                int.TryParse(ss[1], out m);
                return h * 3600000 + m * 60000 + SSmmmStringToMs(ss[2]);
            }
        }

        private int SSmmmStringToMs(string ssmmm)
        {
            string[] ss = ssmmm.Split(new char[] { '.' });
            if (ss.Length == 1)
            {
                //只有ss数字字符串
                int s = 0;
                int.TryParse(ss[0], out s);
                return s * 1000;
            }
            else
            {
                int s = 0;
                int.TryParse(ss[0], out s);
                int mm = 0;
                // The digits after the dot are added as a plain number of milliseconds, not as a
                // decimal fraction. So "1.5" gives 1005, while "1.500" gives 1500.
                int.TryParse(ss[1], out mm);
                //都去掉了，只有s.mmm
                return s * 1000 + mm;
            }
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            //将数字转换为显示文本:90000-->01:30.000
            int ms = (int)value;
            Time = MsToTimeStringMMSSmmm(ms);
            return Time;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string ms = (string)value;
            Ms = MMSSmmmStringToMs(ms);
            return Ms;
        }

    }
}
