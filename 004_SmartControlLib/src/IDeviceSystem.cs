/*
 * Declares what a monitor system must offer: setting up communication from caller-supplied
 * objects, initialising, logging in, loading its sub-device systems, finding one by its base, and
 * handling raw byte data from devices and notifications.
 */
using System.Collections.Generic;
using System.Threading;
using System.IO;


namespace SmartControlLib
{
    public interface IMonitorSystemMethod
    {

        void InitComm(object[] commObjects);//给出工作的通信方式，并根据工作的通信方式初始化
        void InitDeviceSystem();
        void Login(object[] loginParas);
        void LoadSubDeviceSystems();
        ISubDeviceSystemMethod FindSubDeviceSystem(ISubDeviceSystemBase subDeviceSystemBase);
        void ProcessDeviceSystemData(object sender, byte[] states);//DataStruct 指的是DeviceSystem下的Device
        void ProcessNotifyData(byte[] cmds);//子系统上传的数据变化

    }
}
