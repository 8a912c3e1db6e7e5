/*
 * Holds start-up and run state for one monitor application and its sub-device systems. The fields
 * are laid out in declaration order with one-byte packing and fixed-length ANSI string buffers, so
 * the class can be marshalled as a flat block. ToString renders a short multi-line summary for
 * display, and ToIotDictionary exports most fields as name and value pairs under a flag the caller
 * gives.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace SmartControlLib
{
    /// <summary>
    /// 该结构是多个SMM及其相关子设备系统启动的参数控制结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]//以单字节对齐
    public class SmartHomeChannel
    {
        public int appid;
        /// <summary>
        /// Under default marshalling each bool in a sequential class becomes a four-byte Win32
        /// BOOL, so Pack = 1 does not make these flags one byte each.
        /// </summary>
        public bool canused;
        public bool autostart;
        public bool loaded;
        public bool Deviceloaded;
        public bool visible;
        public bool winvisible;

        public int PID;//线程ID或进程ID存储该 MonitorSystem所在进程或线程的 PID，也是SmartMonitorMethod的实现代码中SmartMonitormethod的 私 有 字 段
        //cmm的这个变量并没有对应 子 设 备 的PID
        public int DevicePID;//线程ID或进程ID存储该 子设备系统所在进程或线程的 PID，也是SmartMonitorMethod的实现代码中Devicemethod的 私 有 字 段

        public int DeviceId;//当前 该应用系统中 SubDevicesMethod数量
        public int Port;
        public bool bServer;
        /// <summary>
        /// Stored as an int rather than as the byte-based enum, and it starts as UNKNOW (99);
        /// ToIotDictionary converts it back to a name.
        /// </summary>
        public int CommMode = (int)SmartControlLib.CommMode.UNKNOW;
        /// <summary>
        /// The marshalled buffer for each string has a fixed number of characters set by SizeConst,
        /// here 32.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string password;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string user;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string serverIP;// "Monitor"访问地址	
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string name;//"Monitor"程序名
                           //system时间格式总是： "2012-01-01-16-55-45" 19长度加一个0，"NY-RY-TY-SY-fY-MY-DY"
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string starttime;//启动的时间
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string assembly;//监视器的程序集
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string description;//名称
        /// <summary>
        /// Static fields are not part of the marshalled instance layout.
        /// </summary>
        public static int SHFLAG=1515870810;//系统内的通信校验码
        public static string sharememoryfile = "IotShareFile";
        public static string mutexname = "IotMutex";

        public override string ToString()
        {
            string li = "名称=" + name + "，识别号=" + appid.ToString() + "，\r\n";
            li += "程序集=" + assembly + "，启动时间=" + starttime + "，\r\n";
            li += "可用=" + canused.ToString() + "，自启动=" + autostart.ToString() + "，显示=" + visible.ToString() + "，\r\n";
            li += "SHM PID=" + PID.ToString() + "，Device PID=" + DevicePID.ToString() + "，\r\n";
            li += "SHM加载否=" + loaded.ToString() + "，Device加载否=" + Deviceloaded.ToString() + "\r\n";
            return li;

        }
        public IotDictionary ToIotDictionary(int flag)
        {
            IotDictionary iotd = new IotDictionary(flag);
            iotd.AddNameValue("设备系统", name);
            iotd.AddNameValue("DMID", appid.ToString());
            iotd.AddNameValue("程序集", assembly);
            iotd.AddNameValue("启动时间", starttime);
            iotd.AddNameValue("进程PID", PID.ToString());
            iotd.AddNameValue("Device PID", DevicePID.ToString());
            // The int is narrowed to byte before the enum cast, so 2 prints as TCP and 99 as
            // UNKNOW, and a value with no enum name prints as its number.
            iotd.AddNameValue("通信方式", ((CommMode)((byte)CommMode)).ToString());
            
            iotd.AddNameValue("设备服务端", bServer.ToString());
            iotd.AddNameValue("服务端IP", serverIP);
            iotd.AddNameValue("端口", Port.ToString());
            iotd.AddNameValue("密码", password);
            iotd.AddNameValue("用户名", user);
            iotd.AddNameValue("CMM 加载否", loaded.ToString());
            iotd.AddNameValue("子设备系统的数量", DeviceId.ToString());
            iotd.AddNameValue("Device加载否", Deviceloaded.ToString());

            return iotd;
        }

    }
   
}
