/*
 * Converts a millisecond count to hh:mm:ss.mmm text for a WPF binding and back, accepting both
 * ASCII and full-width separators when parsing.
 */
using System;
using System.Windows.Data;

namespace LordeTia
{
    public class MsToStringConverter : IValueConverter
    {
        private int ms;
        private string time;
        public int Ms
        {
            get => ms;
            set => ms = value;
        }
        public string Time
        {
            get => time;
            set => time = value;
        }

        //自定义的转换方法
        private string MsToTimeStringHHMMSSmmm(int ms)
        {
            // For example, 3723004 gives "01:02:03.004"; hours do not wrap, so 90000000 gives
            // "25:00:00.000".
            return string.Format("{0:00}:{1:00}:{2:00}.{3:000}", ms / 3600000, ms / 1000 / 60 % 60, ms / 1000 % 60, ms % 1000);
        }
        private int HHMMSSmmmStringToMs(string hhmmssmmm)
        {
            //自通用字串格式hh:mm:ss.mmm转化为不定型数值格式ms
            string[] fields = hhmmssmmm.Split(new char[] { ':', '：' });
            // One field is read as seconds, two as minutes and seconds, and three or more as
            // hours, minutes and seconds, ignoring any further fields.
            if (fields.Length == 1)
            {
                return SSMMStringToMs(fields[0]);
            }
            else if (fields.Length == 2)
            {
                int min = 0;
                // Text that does not parse counts as 0.
                int.TryParse(fields[0], out min);
                return min * 60000 + SSMMStringToMs(fields[1]);
            }
            else 
            {
                int h = 0;
                int.TryParse(fields[0], out h);
                int min = 0;
                int.TryParse(fields[1], out min);
                return h * 3600000 + min * 60000 + SSMMStringToMs(fields[2]);
            }                                
        }
        private int SSMMStringToMs(string ssmmm)
        {
            //自通用字串格式ss.mmm转化为不定型数值格式ms
            string[] sec = ssmmm.Split(new char[] { '.', '．' });
            if (sec.Length == 1)
            {
                int s = 0;
                int.TryParse(sec[0], out s);
                return s * 1000;
            }
            else
            {
                int s = 0;
                int.TryParse(sec[0], out s);
                int m = 0;
                int.TryParse(sec[1], out m);
                // The part after the dot is taken as whole ms, so "3.5" gives 3005 and "3.500"
                // gives 3500.
                return s * 1000 + m;
            }     
        }

        //binding T0 传递参数ms，返回time
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
   
            // value must be a boxed int.
            int ms = (int)value;
            return MsToTimeStringHHMMSSmmm(ms);

        }

        //binding FROM返回ms
        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            string s = (string)value;
            // For example, "1:02:03.004" gives 3723004.
            return HHMMSSmmmStringToMs(s);
        }
    }

}
