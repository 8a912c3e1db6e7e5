/*
 * Holds shared string flags and labels: "1"/"0" codes for signal and on/off states, Chinese on/off
 * and AND/OR words, and check/cross marks.
 */
namespace SmartControlLib
{
    public class Constant
    {
        public Constant(){}

        public static string HasSignal = "1";
        public static string HasNoSignal = "0";
        public static string TurnOn = "1";
        public static string TurnOff = "0";
        public static string TurnOn2 = "开启";
        public static string TurnOff2 = "关闭";

        public static string Yes = "√";
        public static string No = "ㄨ";

        public static string AND = "并且";
        public static string OR = "或者";

    }
}
