/*
 * Converts between millisecond or second counts and colon-separated clock strings, and maps dates
 * to a weekday index, a weekday name and a year-month-day string. The string parsers split on
 * either an ASCII or a full-width colon and hand the last field to SSmmmStringToMs, which splits
 * seconds from milliseconds on an ASCII or full-width period. Fields that fail to parse count as
 * zero rather than throwing.
 */
using System;

namespace CommTools
{
    public class DateWeekTool
    {
        public static string MsToTimeStringHHMMSSmmm(int ms)
        {
            // Hours are not wrapped at 24: 3723004 ms gives 01:02:03.004, and 90000000 ms gives
            // 25:00:00.000.
            return string.Format("{0:00}:{1:00}:{2:00}.{3:000}", ms / (1000 * 60 * 60), ms / 1000 / 60 % 60, ms / 1000 % 60, ms % 1000);
        }
        public static string MsToTimeStringMMSSmmm(int ms)
        {
            // Minutes are not wrapped at 60, so 3723004 ms gives 62:03.004.
            return string.Format("{0:00}:{1:00}.{2:000}", ms / (1000 * 60), ms / 1000 % 60, ms % 1000);
        }
        public static int MMSSmmmStringToMs(string mmssmmm)
        {
            // One field is read as seconds, two as minutes and seconds, and three or more as
            // hours, minutes and seconds, with any further fields ignored; "1:02:03.004" gives
            // 3600000 + 120000 + 3004 = 3723004.
            string[] items = mmssmmm.Split(new char[] { ':', '：' });
            if (items.Length == 1)
                return SSmmmStringToMs(items[0]);
            else if (items.Length == 2)
            {
                int m = 0;
                int.TryParse(items[0], out m);
                return m * 60 * 1000 + SSmmmStringToMs(items[1]);
            }
            else
            {
                int h = 0;
                int.TryParse(items[0], out h);
                int m = 0;
                int.TryParse(items[1], out m);
                return h * 60 * 60 * 1000 + m* 60 * 1000 + SSmmmStringToMs(items[2]);
            }

        }
        /// <summary>
        /// Parses exactly as MMSSmmmStringToMs does, so a string without an hours field is accepted
        /// here too.
        /// </summary>
        public static int HHMMSSmmmStringToMs(string hhmmssmmm)
        {
            string[] items = hhmmssmmm.Split(new char[] { ':', '：' });
            if (items.Length == 1)
                return SSmmmStringToMs(items[0]);
            else if (items.Length == 2)
            {
                int m = 0;
                int.TryParse(items[0], out m);
                return m * 60 * 1000 + SSmmmStringToMs(items[1]);
            }
            else
            {
                int h = 0;
                int.TryParse(items[0], out h);
                int m = 0;
                int.TryParse(items[1], out m);
                return h * 60 * 60 * 1000 + m * 60 * 1000 + SSmmmStringToMs(items[2]);
            }
            
        }
        /// <summary>
        /// 秒.毫秒 的时间转为毫秒
        /// </summary>
        /// <param name="ssmmm"></param>
        /// <returns></returns>
        public static int SSmmmStringToMs(string ssmmm)
        {
            // The part after the period is read as a whole number of milliseconds, so three digits
            // are expected: "3.004" gives 3004, while "3.5" gives 3005.
            string[] items = ssmmm.Split(new char[] { '.', '．' });
            if (items.Length == 1)
            {
                int s = 0;
                int.TryParse(items[0], out s);
                return s * 1000;
            }
            int ss = 0;
            int.TryParse(items[0], out ss);
            int ms = 0;
            int.TryParse(items[1], out ms);
            return ss * 1000 + ms;
        }


        /// <summary>
        /// Indexed by the DayOfWeek value, which starts with Sunday as 0.
        /// </summary>
        static string[] weekdays = new string[] { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };

        /// <summary>
        /// Returns 0 to 6 with Sunday as 0, as DayOfWeek numbers the days.
        /// </summary>
        public static int GetWeek(DateTime date)
        {
            int week = (int)date.DayOfWeek;
            return week;
        }

        public static string GetWeekString(DateTime date)
        {
            int week = (int)date.DayOfWeek;
            return weekdays[week];
        }
        public static string DateToStr(DateTime date)
        {
            return string.Format("{0:0000}-{1:00}-{2:00}", date.Year, date.Month, date.Day);
        }

        /// <summary>
        /// 将秒数转为时:分:秒的形式
        /// </summary>
        /// <param name="second"></param>
        /// <returns></returns>
        public static string SecondToTimeString(int second)
        {
            // Hours are not wrapped, so 90061 seconds gives 25:01:01.
            return string.Format("{0:00}:{1:00}:{2:00}", second / 3600, (second / 60) % 60, second % 60);
        }
        /// <summary>
        /// 将 时:分:秒 转为秒数
        /// </summary>
        /// <param name="hhmmss"></param>
        /// <returns></returns>
        public static int TimeStringToSecond(string hhmmss)
        {
            int hh = 0;
            int mm = 0;
            int ss = 0;
            // Fields are taken from the right: one field is seconds, two are minutes and seconds,
            // and with more than two only the first three count; "1:02:03" gives 3723.
            string[] items = hhmmss.Split(new char[] { ':', '：' });
            if (items.Length == 1)
                int.TryParse(items[0], out ss);
            else if (items.Length == 2)
            {
                int.TryParse(items[1], out ss);
                int.TryParse(items[0], out mm);
            }
            else if (items.Length > 2)
            {
                int.TryParse(items[2], out ss);
                int.TryParse(items[1], out mm);
                int.TryParse(items[0], out hh);
            }
            return hh * 3600 + mm * 60 + ss;
        }

        public static string NowTimeString()
        {
            // The fractional part of the current time of day is cut off before formatting.
            return SecondToTimeString((int)DateTime.Now.TimeOfDay.TotalSeconds);
        }
    }
}
