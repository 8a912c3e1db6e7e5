namespace SmartControlLib
{
    /// <summary>
    /// Monitor客户端与Monitor Server通信协议
    /// </summary>
    public class IotMonitorProtocol
    {
        /// <summary>
        /// 级别95以下的信息，主要是上级系统给下级系统的命令和数据
        /// </summary>
        public static string LOGIN = "500";//登录
        /// <summary>
        /// Command codes are compared as strings, so "501" and 501 are not interchangeable. Keep
        /// each value unique.
        /// </summary>
        public static string APPSTATE = "501";//改变应用系统状态、也可能是带出应用系统信息的状态改变
        public static string STARTAPP = "502";//启动应用系统
        public static string SHOWDMMUI = "503";//下发显示设备监视器界面的命令
        public static string UPDATEPICTURE = "504";//下发更换平面布置图的命令
        public static string SHACTRL = "505";//下发执行动作的指令

        public static string DEVSTATE = "506";//下载执行动作返回
        public static string GETTASK = "507";//查询运行管理中的任务
        public static string MENDTASK = "508";
        public static string RUNTASK = "509";

        public static string GETALARM = "510";//查询上次运行的报警信息
        public static string MENDALARM = "511";//更改了报警参数，如报警的时间间隔
        
        /// <summary>
        /// 级别96-99的信息，主要是底层给上级系统发送的命令和数据
        /// </summary>
        public static string TEXT = "512";//回答文本
        public static string CAMERA = "513";//回答视频
        public static string SCREEM = "514";//监视器全屏时的截图
        public static string SETALARM = "515";//更改了报警参数，如报警的时间间隔
        public static string MESSAGE = "516";//回答文本
        public static string NEWDEVICE = "517";//发现新设备
        /// <summary>
        /// 给子客户端的信息
        /// </summary>
        public static string MENDDEVICE = "518";//更改了设备参数，哪一个设备的什么参数，如超市的价格
        /// <summary>
        /// Codes run from 500 to 522, then resume at 530 and at 540.
        /// </summary>
        public static string REBOOT = "519";//电脑重启
        public static string CLIENTEXIT = "520";//退出monitor
        public static string ERRHINT = "521";
        public static string TESTCONECTION = "522";//测试网络连接
       
        public static string ASKUSERINFO = "530";//查询系统token，或发送系统token
        public static string DEVICESYSTEMINFO = "531";//下传monitor设备系统信息，沿级别发送
        public static string MENDCLOUNDIP = "532";//cloud 的ip和端口
        /// <summary>
        /// 底层信息
        /// </summary>
        public static string NEWCLIENT = "540";//新设备连接到了monitorSystem
        public static string POSITIONCHANGED = "541";//原生子系统中的子设备的位置发生了改变。
    }
}
