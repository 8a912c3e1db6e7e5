/*
 * Contracts for a device model in which one device, identified by SSID and DID and placed at X, Y,
 * Z, owns six lists of sub-devices, one for each signal kind: digital in and out, analog in and
 * out, and stream in and out. Every sub-device interface extends IBaseDevice for its identity and
 * descriptions. Each then adds the value type for its kind (a bool state, a double value with
 * range and decimal places, or a typed byte array) and an event built on the matching delegate.
 * ISubDeviceSystemMethod is the call surface that reaches these by device id and sub-device id to
 * query state or send output.
 */
using System.Collections.Generic;
using System.IO;


namespace SmartControlLib
{
    public interface ISubDeviceSystemMethod
    {
        /// <summary>
        /// Each kind has a whole-device query that takes only did and, further down, a single-point
        /// query that takes did and sdid.
        /// </summary>
        bool GetDOState(ushort did);
        bool GetDIState(ushort did);
        bool GetAOState(ushort did);
        bool GetAIState(ushort did);
        bool GetSOState(ushort did);
        bool GetSIState(ushort did);
        bool GetOneDOState(ushort did, ushort sdid);
        bool GetOneDIState(ushort did, ushort sdid);
        bool GetOneAOState(ushort did, ushort sdid);
        bool GetOneAIState(ushort did, ushort sdid);
        bool GetOneSOState(ushort did, ushort sdid);
        bool GetOneSIState(ushort did, ushort sdid);
        /// <summary>
        /// Only the three output kinds have send calls. DO carries one bool, AO an array of doubles
        /// and SO raw bytes, and the interface sets no array length.
        /// </summary>
        void SendDO(ushort did,ushort sdid,bool On);
        void SendAO(ushort did, ushort sdid, double[] value);
        void SendSO(ushort did, ushort sdid, byte[] value);
    }
    public interface IDevice:IWriteReadInterface
    {
        ISubDeviceSystemBase owner { get; set; }//该子设备所属于的子系统
        ushort SSID { get; set; }
        ushort DID { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        int Tag { get; set; }
        bool Used { get; set; }
        string DeviceName { get; set; }//DeviceName是协议的一部分，是设备映像中固定的，不需要从页面中取值
        string PositionDescription { get; set; }//页面中的内容，用户可变
        string IEEEOrMacAddress { get; set; }//IEEE/MAC地址
        string Memo { get; set; }

        /// <summary>
        /// Each factory returns a sub-device of the matching kind; the six lists below hold
        /// sub-devices by the same kinds.
        /// </summary>
        IDeviceDO NewDeviceDO();
        IDeviceDI NewDeviceDI();
        IDeviceAO NewDeviceAO();
        IDeviceAI NewDeviceAI();
        IDeviceSO NewDeviceSO();
        IDeviceSI NewDeviceSI();

        List<IDeviceDI> DIDevices { get; set; }
        List<IDeviceDO> DODevices { get; set; }
        List<IDeviceAI> AIDevices { get; set; }
        List<IDeviceAO> AODevices { get; set; }
        List<IDeviceSI> SIDevices { get; set; }
        List<IDeviceSO> SODevices { get; set; }

        /// <summary>
        /// The DeviceType argument names one of the six signal kinds, and Unknow is also a possible
        /// value.
        /// </summary>
        string GetState(DeviceType DeviceType);
        void Clear();//清除Types和States
        string ToString();

    }
    public interface IBaseDevice
    {
        /// <summary>
        /// DeviceType tags the sub-device with its kind, so code that holds only an IBaseDevice can
        /// tell which derived interface applies.
        /// </summary>
        DeviceType DeviceType { get; set; }
        ushort ParentID { get; set; }
        ushort SDID { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        int Tag { get; set; }//根据需要，Tag的用来记录数据地方
        string UnitName { get; set; }
        string FunctionDescription{ get; set; }
        string ControlDescription { get; set; }//DO命令通过数据发送的字符传的格式如下"开启门禁,关闭门禁",合法的输入值分别为“0,1","1,0"
        string Blacklist { get; set; }
        string Whitelist { get; set; }
    }
    public interface IDeviceDI : IBaseDevice, IWriteReadInterface
    {
        event DigitalDataChanged OnDigitalDataChanged;
        bool HasSignal { get; set; }
        string PictureON { get; set; }
        string PictureOFF { get; set; }
        string ToString();
    }
    public interface IDeviceDO : IBaseDevice, IWriteReadInterface
    {
        event DigitalDataChanged OnDigitalDataChanged;
        DOType DoType { get; set; }

        PowerState PowerState { get; set; }
        bool ON { get; }

        string PictureON { get; set; }
        string PictureOFF { get; set; }
        string ToString();
    }
    public interface IDeviceAI : IBaseDevice, IWriteReadInterface
    {
        event AnalogDataChanged OnAnalogDataChanged;
        double AiValue { get; set; }
        double AiMin { get; set; }
        double AiMax { get; set; }
        byte DotPlace { get; set; }
        string Picture { get; set; }
        string ToString();
    }
    public interface IDeviceAO : IBaseDevice, IWriteReadInterface
    {
        event AnalogDataChanged OnAnalogDataChanged;
        double AoValue { get; set; }// Percent 0.0~1.0
        double AoMin { get; set; }
        double AoMax { get; set; }
        byte DotPlace { get; set; }
        string Picture { get; set; }
        string ToString();
    }
    public interface IDeviceSI : IBaseDevice, IWriteReadInterface
    {
        event StreamDataChanged OnStreamDataChanged;
        StreamType StreamType { get; set; }
        /// <summary>
        /// How these bytes are read depends on StreamType, for example UTF-8 text for TEXT or JSON
        /// text for STRINGJSON.
        /// </summary>
        byte[] SiValue { get; set; }
        string Picture { get; set; }
        string ToString();
    }
    public interface IDeviceSO : IBaseDevice, IWriteReadInterface
    {
        event StreamDataChanged OnStreamDataChanged;
        StreamType StreamType { get; set; }
        byte[] SoValue { get; set; }
        string Picture { get; set; }
        string ToString();
    }


}
