namespace SmartControlLib
{
    /// <summary>
    /// The values are fixed and stored as bytes in the channel record, so they must not be
    /// renumbered.
    /// </summary>
    public enum CommMode : byte
    {
        RS232 = 0, SHAREMEMORY = 1, TCP = 2, TCPFree = 3,
        ZIGBEE = 4, BLUETOOTH = 5, CLOUD = 6, UNKNOW = 99
    }
    /// <summary>
    /// 设备数据类型
    /// </summary>
    public enum DeviceType : byte
    {
        /// <summary>
        /// 开关量输入。开关信号,在系统中表示为bool量
        /// </summary>
        DI = 0,
        /// <summary>
        /// 开关量输出.开关信号,在系统中表示为bool量
        /// </summary>
        DO = 1,
        /// <summary>
        /// 模拟量输入,在系统中表示为double量
        /// </summary>
        AI = 2,
        /// <summary>
        /// 模拟量输出,在系统中表示为double量
        /// </summary>
        AO = 3,
        /// <summary>
        /// 流数据采集,在系统中表示为byte[]字节流
        /// </summary>
        SI = 4,
        /// <summary>
        /// 流数据输出,在系统中表示为byte[]字节流, 群发设备采用此类型
        /// </summary>
        SO = 5,
        Unknow = 99

    }
    /// <summary>
    /// Persisted as a byte, so the values must stay fixed.
    /// </summary>
    public enum DOType : byte
    {
        /// <summary>
        /// 开关量输入的开关类型为常开。
        /// </summary>
        Open = 0,
        /// <summary>
        /// 开关量输入的开关类型为常闭。
        /// </summary>
        Close = 1,
        /// <summary>
        /// 开关类型为切换（点击切换）。
        /// </summary>
        SW = 2
    }
    /// <summary>
    /// 流数据内容的类型，由它确定如何处理流中的数据
    /// 1			string				Unicode（UTF8）编码的文本
    /// 2			Image				编码后的一个图像的完整数据
    /// 3			Audio				编码后的一段音频。
    /// 4			File				编码后的一段文件
    /// 5			Location	经度与纬度的混合字节数组，用于对地图上标注一个点
    /// 6			Polyline	经度与纬度列表，按顺序用直线连接，闭合则为多边形
    /// 7			Json			json(UTF8)文本字节数组
    /// </summary>
    public enum StreamType : byte
    {
        /// <summary>
        /// Values start at 0 for Unknow. This puts TEXT at 1 through STRINGJSON at 7, matching the
        /// numbered list above, so new members must only be added at the end.
        /// </summary>
        Unknow = 0,
        TEXT,
        IMAGE,
        AUDIO,
        FILE,
        LOCATION,
        MESH,
        STRINGJSON
        //后续可以增加
    }
    public enum PowerState : byte
    {
        /// <summary>
        /// 设备主体打开后，电源是开着的。
        /// </summary>
        PowerON = 0,
		/// <summary>
		/// 设备主体打开后，电源是关闭的。
		/// </summary>
		PowerOFF = 1
    }
   
}
