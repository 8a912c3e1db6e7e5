using System.Collections.Generic;
using System.Threading;
using System.IO;


namespace SmartControlLib
{
    public interface IMonitorSystemMethod
    {

        /// <summary>
        /// Must run before Login, because it selects the communication mode and initialises it.
        /// </summary>
        void InitComm(object[] commObjects);//给出工作的通信方式，并根据工作的通信方式初始化
        void InitDeviceSystem();
        void Login(object[] loginParas);
        void LoadSubDeviceSystems();
        ISubDeviceSystemMethod FindSubDeviceSystem(ISubDeviceSystemBase subDeviceSystemBase);
        void ProcessDeviceSystemData(object sender, byte[] states);//DataStruct 指的是DeviceSystem下的Device
        void ProcessNotifyData(byte[] cmds);//子系统上传的数据变化

    }
    public interface IDeviceSystemBase
    {
        IMonitorSystemBase owner { get; set; }
        ushort DMID { get; set; }//该DeviceSystem所属的DMID

        string Description { get; set; }//子设备的描述
        ushort DSID { get; set; }//该DeviceInfo来自哪个DeviceSystem,即是所属哪个DmmClient,理论上描述Device，而不属于Device
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        int Tag { get; set; }//根据需要，Tag的用来记录数据地方, 例如Zigbee的Carrier信道

        List<ISubDeviceSystemBase> SubDeviceSystems { get; set; }
        void WriteToStream(BinaryWriter bw);
        byte[] GetBytes();
        void ReadFromStream(BinaryReader br);
        void ReadFromBuffer(byte[] buffer);
        /// <summary>
        /// Resets only the identifying fields and keeps the attached implementation objects.
        /// </summary>
        void Clear();//清除DMID，但保留SubDeviceSystemImpl和SubDeviceSystemMethod
        /// <summary>
        /// Returns the concrete SubDeviceSystemBase type, not the ISubDeviceSystemBase interface.
        /// </summary>
        SubDeviceSystemBase NewSubDeviceSystem();
    }
    public interface ISubDeviceSystemBase
    {
        IDeviceSystemBase owner { get; set; }
        ushort DSID { get; set; }
        string Description { get; set; }
        string ParentDescription { get; set; }
        ushort SSID { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        int Tag { get; set; }

        List<IDevice> Devices { get; set; }
        void WriteToStream(BinaryWriter bw);
        byte[] GetBytes();
        void ReadFromStream(BinaryReader br);
        void ReadFromBuffer(byte[] buffer);
        void Clear();//清除SDID，但保留Devices
        IDevice NewDevice();
    }
    public interface IMonitorSystemBase
    {
        IMonitorSystemMethod iMonitorSystemMethod { get; set; }//Monitor Method的实现者
        string Description { get; set; }
        string FileName { get; set; }
        ushort DMID { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        CommMode CommType { get; set; }
        bool bServer { get; set; }
        int Tag { get; set; }

        List<IDeviceSystemBase> DeviceSystems { get; set; }
        void SaveToFile();
        void ReadFromFile(string filename);
        void WriteToStream(BinaryWriter bw);
        byte[] GetBytes();
        void ReadFromStream(BinaryReader br);
        void ReadFromBuffer(byte[] buffer);
        void Clear();//清除SubDeviceSystemInfo类，但保留SubDeviceSystemImpl和SubDeviceSystemMethod
        /// <summary>
        /// Lets callers work on a duplicate without changing the live instance.
        /// </summary>
        IMonitorSystemBase Copy();

        IDeviceSystemBase NewDeviceSystem();
    }
}
