/*
 * Holds a set of plug-in monitor systems loaded from DLLs and answers lookups down their
 * hierarchy: monitor system (DMID), device system (DSID), sub-device system (SSID), device (DID)
 * and typed sub-device (SDID) of kind DI, DO, AI, AO, SI or SO. Add loads an assembly, builds its
 * MonitorSystem type with a config path, and appends the instance, the assembly and the caller's
 * appid to three parallel lists. RemoveAt and Clear keep those lists aligned by index. The static
 * getters walk one level at a time, each taking the first match and returning null when a level
 * has none. The instance Info methods format text rows from what the getters find, and the
 * Subdevices methods gather typed sub-devices into one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SmartControlLib
{
    /// <summary>
    /// 多个监控设置
    /// </summary>
    public class IotDMPs
    {
        /// <summary>
        /// Parallel lists: entry i of monitorsystems, assemblys and appids belongs to the same
        /// loaded plug-in; Add appends to all three, and RemoveAt and Clear change all three
        /// together.
        /// </summary>
        public List<IMonitorSystemBase> monitorsystems = null;
        public List<Assembly> assemblys = null;
        /// <summary>
        /// FindSmartHomeByAppid reads this list at the positions of monitorsystems, so it must keep
        /// the same length and order.
        /// </summary>
        public List<int> appids = null;

        public IotDMPs()
        {
			monitorsystems = new List<IMonitorSystemBase>();
            assemblys = new List<Assembly>();
            appids = new List<int>();
        }
        ~IotDMPs()
        {
            // Runs Clear when the object is finalized, emptying the three lists.
            Clear();
        }
        /// <summary>
        /// 根据DMID获得监控获得
        /// </summary>
        /// <param name="ms">多监控</param>
        /// <param name="DMID">监控ID</param>
        /// <returns>监控系统</returns>
        public static IMonitorSystemBase GetMonitorSystem(IotDMPs ms, ushort DMID)
        {
            // Takes the first monitor system whose DMID matches, in the order they were added, so
            // with duplicate DMIDs the later ones are never returned. ms must not be null, since
            // nothing here catches the dereference.
            List<IMonitorSystemBase> list = ms.monitorsystems.Where(x => x.DMID == DMID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        //通过DSID获得设备系统
        /// <summary>
        /// 根据DSID获得设备系统
        /// </summary>
        /// <param name="DSID">设备系统ID()</param>
        /// <returns>设备系统</returns>
        public static IDeviceSystemBase GetDeviceSystem(IMonitorSystemBase ms, ushort DSID)
        {
            // Same first-match rule on DSID; unlike the GetDevice overloads, exceptions from
            // reading DeviceSystems are not caught here.
            List<IDeviceSystemBase> list = ms.DeviceSystems.Where(x => x.DSID == DSID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        //通过设备ID和子设备系统ID获得子设备系统
        /// <summary>
        /// 根据设备ID和子设备系统ID获取子设备系统
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <returns></returns>
        public static ISubDeviceSystemBase GetSubDeviceSystem(IMonitorSystemBase ms, ushort DSID, ushort SSID)
        {
            // Resolves the device system by DSID first, then looks for the SSID only inside that
            // first device system; a matching SSID under a second device system with the same DSID
            // is not seen.
            List<IDeviceSystemBase> list = ms.DeviceSystems.Where(x => x.DSID == DSID).ToList();
            if (list.Count == 0) return null;
            List<ISubDeviceSystemBase> subsystems = list[0].SubDeviceSystems.Where(x => x.SSID == SSID).ToList();
            if (subsystems.Count == 0) return null;
            return subsystems[0];
        }
        //通过设备ID、子设备系统的ID、设备ID获得设备
        /// <summary>
        /// 根据设备系统ID和子设备系统ID和设备ID获取设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <returns></returns>
        public static IDevice GetDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID)
        {
            // Walks DSID, then SSID, then DID with the first-match rule at each level. The try
            // turns any exception on the way, such as a null ms or a null collection, into a null
            // result, so a caller cannot tell a failure from an ID that does not exist.
            try
            {
                List<IDeviceSystemBase> list = ms.DeviceSystems.Where(x => x.DSID == DSID).ToList();
                if (list.Count == 0) return null;
                List<ISubDeviceSystemBase> subsystems = list[0].SubDeviceSystems.Where(x => x.SSID == SSID).ToList();
                if (subsystems.Count == 0) return null;
                List<IDevice> devices = subsystems[0].Devices.Where(x => x.DID == DID).ToList();
                if (devices.Count == 0) return null;
                return devices[0];
            }
            catch { return null; }
        }
        /// <summary>
        /// 通过监控id设备系统ID子设备系统ID设备ID获得设备
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <returns></returns>
        public static IDevice GetDevice(IotDMPs dmps, ushort DMID, ushort DSID, ushort SSID, ushort DID)
        {
            // Same walk as the overload above but starting from the collection; a null dmps throws
            // inside GetMonitorSystem and is caught here, giving null.
            try
            {
                IMonitorSystemBase ms = GetMonitorSystem(dmps, DMID);
                if (ms == null) return null;
                List<IDeviceSystemBase> list = ms.DeviceSystems.Where(x => x.DSID == DSID).ToList();
                if (list.Count == 0) return null;
                List<ISubDeviceSystemBase> subsystems = list[0].SubDeviceSystems.Where(x => x.SSID == SSID).ToList();
                if (subsystems.Count == 0) return null;
                List<IDevice> devices = subsystems[0].Devices.Where(x => x.DID == DID).ToList();
                if (devices.Count == 0) return null;
                return devices[0];
            }
            catch { return null; }
        }

        /// <summary>
        /// 通过监控系统ID，设备系统ID，子设备系统ID，设备ID，获得一个子设备，
        /// 可以互相强制转换，转换失败的为null。
        /// 获取一个具体类型的子设备必须给出对应的类型
        /// </summary>
        /// <param name="dmps"></param>
        /// <param name="DMID">监控系统ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备系统ID</param>
        /// <param name="subdvtype">获取的子设备类型</param>
        /// <returns></returns>
        public static IBaseDevice GetOneSubdevice(IotDMPs dmps, ushort DMID,ushort DSID, ushort SSID, ushort DID, ushort SDID,
            string subdvtype)
        {
            IMonitorSystemBase ms = GetMonitorSystem(dmps, DMID);
            // Every branch needs this monitor system, so an unknown DMID returns null before the
            // type name is examined.
            if (ms == null) return null;
            
            // subdvtype is compared exactly and case-sensitively with the names of DeviceType.DI
            // through SO: "AI" routes to GetAISubDevice, while "ai" or any unlisted name falls
            // through to null. The typed result comes back as IBaseDevice, so a caller needing the
            // typed interface must cast it.
            if (subdvtype == DeviceType.DI.ToString()) return GetDISubDevice(ms, DSID, SSID, DID, SDID);
            if (subdvtype == DeviceType.DO.ToString()) return GetDOSubDevice(ms, DSID, SSID, DID, SDID);
            if (subdvtype == DeviceType.AI.ToString()) return GetAISubDevice(ms, DSID, SSID, DID, SDID);
            if (subdvtype == DeviceType.AO.ToString()) return GetAOSubDevice(ms, DSID, SSID, DID, SDID);
            if (subdvtype == DeviceType.SI.ToString()) return GetSISubDevice(ms, DSID, SSID, DID, SDID);
            if (subdvtype == DeviceType.SO.ToString()) return GetSOSubDevice(ms, DSID, SSID, DID, SDID);
            
            return null;
        }
        //通过具体的参数获得子设备
        /// <summary>
        /// 通过具体ID获得指定的子设备
        /// </summary>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceDI GetDISubDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID, ushort SDID)
        {
            // Reuses GetDevice, so any failure in the DSID/SSID/DID walk becomes null here; the
            // SDID filter below is outside that try.
            IDevice dv = GetDevice(ms, DSID, SSID, DID);
            if (dv == null) return null;

            // First DI sub-device with this SDID; the DO, AI, AO, SI and SO getters below differ
            // only in the list they search.
            List<IDeviceDI> list = dv.DIDevices.Where(x => x.SDID == SDID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 通过具体ID获得指定的子设备Digital Output
        /// </summary>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceDO GetDOSubDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID, ushort SDID)
        {
            IDevice dv = GetDevice(ms, DSID, SSID, DID);
            if (dv == null) return null;

            List<IDeviceDO> list = dv.DODevices.Where(x => x.SDID == SDID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 通过具体ID获得指定的子设备Analog Input
        /// </summary>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceAI GetAISubDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID, ushort SDID)
        {
            IDevice dv = GetDevice(ms, DSID, SSID, DID);
            if (dv == null) return null;

            List<IDeviceAI> list = dv.AIDevices.Where(x => x.SDID == SDID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 通过具体ID获得指定的子设备Analog Output
        /// </summary>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceAO GetAOSubDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID, ushort SDID)
        {
            IDevice dv = GetDevice(ms, DSID, SSID, DID);
            if (dv == null) return null;

            List<IDeviceAO> list = dv.AODevices.Where(x => x.SDID == SDID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 通过具体ID获得指定的子设备Serial Input
        /// </summary>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceSI GetSISubDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID, ushort SDID)
        {
            IDevice dv = GetDevice(ms, DSID, SSID, DID);
            if (dv == null) return null;

            List<IDeviceSI> list = dv.SIDevices.Where(x => x.SDID == SDID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 通过具体ID获得指定的子设备Serial Out
        /// </summary>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceSO GetSOSubDevice(IMonitorSystemBase ms, ushort DSID, ushort SSID, ushort DID, ushort SDID)
        {
            IDevice dv = GetDevice(ms, DSID, SSID, DID);
            if (dv == null) return null;

            // Each kind is searched in its own list on the device, so a DI and an SO with the same
            // SDID are found independently by their own getters.
            List<IDeviceSO> list = dv.SODevices.Where(x => x.SDID == SDID).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 根据设备和子设备ID获得子设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceDI GetDISubDevice(IDevice dv, string SDID)
        {
            // The text ID must parse as a ushort: "12" and " 12 " give 12, while "", null, "-1",
            // "70000" or "0x0C" fail and return null before dv is touched. dv itself must not be
            // null.
            ushort sdid = 0;
            if (!ushort.TryParse(SDID, out sdid)) return null;
            List<IDeviceDI> list = dv.DIDevices.Where(x => x.SDID == sdid).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 根据设备和子设备ID获得子设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceDO GetDOSubDevice(IDevice dv, string SDID)
        {
            ushort sdid = 0;
            if (!ushort.TryParse(SDID, out sdid)) return null;
            // Same parse rule as the DI overload, then the DO list is searched.
            List<IDeviceDO> list = dv.DODevices.Where(x => x.SDID == sdid).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 根据设备和子设备ID获得子设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceAI GetAISubDevice(IDevice dv, string SDID)
        {
            ushort sdid = 0;
            if (!ushort.TryParse(SDID, out sdid)) return null;
            List<IDeviceAI> list = dv.AIDevices.Where(x => x.SDID == sdid).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 根据设备和子设备ID获得子设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceAO GetAOSubDevice(IDevice dv, string SDID)
        {
            ushort sdid = 0;
            if (!ushort.TryParse(SDID, out sdid)) return null;
            List<IDeviceAO> list = dv.AODevices.Where(x => x.SDID == sdid).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 根据设备和子设备ID获得子设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceSI GetSISubDevice(IDevice dv, string SDID)
        {
            ushort sdid = 0;
            if (!ushort.TryParse(SDID, out sdid)) return null;
            List<IDeviceSI> list = dv.SIDevices.Where(x => x.SDID == sdid).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 根据设备和子设备ID获得子设备
        /// </summary>
        /// <param name="DSID">设备ID</param>
        /// <param name="SDID">子设备ID</param>
        /// <returns></returns>
        public static IDeviceSO GetSOSubDevice(IDevice dv, string SDID)
        {
            ushort sdid = 0;
            if (!ushort.TryParse(SDID, out sdid)) return null;
            // A number that parses but matches no SO sub-device gives null, the same as a parse
            // failure.
            List<IDeviceSO> list = dv.SODevices.Where(x => x.SDID == sdid).ToList();
            if (list.Count == 0) return null;
            return list[0];
        }
        /// <summary>
        /// 通过appid寻找智能家居，在多个智能家居系统中有时候需要通过appid寻找，通过此函数获得指定的智能家居
        /// </summary>
        /// <param name="appid">appid</param>
        /// <returns></returns>
        public IMonitorSystemBase FindSmartHomeByAppid(int appid)
        {
            // Scans by position and returns the monitor system at the index of the first matching
            // appid. This relies on appids[i] belonging to monitorsystems[i], and it returns null
            // when no appid matches or the lists are empty.
            for (int i = 0; i < monitorsystems.Count; i++)
            {
                if (appid == appids[i]) return monitorsystems[i];
            }
            return null;
        }
        /// <summary>
        /// 获得所有应用的信息，信息为每个信息之间使用，分割。
        /// 信息格式为:appid内容
        /// </summary>
        /// <returns>信息</returns>
        private string[] GetAllAppInfo()
        {
            // Always returns an empty array.
            List<string> list = new List<string>();
            return list.ToArray();
        }
        /// <summary>
        /// 获得设备系统的信息，信息中每个由，分割
        /// 设备系统信息格式为:设备系统ID(设备系统名称)
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <returns>信息</returns>
        public string[] GetDeviceSystemInfo(ushort appid)
        {
            // The appid argument goes to GetMonitorSystem, which compares it with each monitor
            // system's DMID; the appids list is not consulted. A system that is not found returns
            // null, while a system with no device systems returns an empty array.
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            List<string> list = new List<string>();
            // Each row is the ID followed by the description in parentheses: DSID 3 with
            // description Lighting gives "3(Lighting)", and a null description gives "3()".
            for (int i = 0; i < ms.DeviceSystems.Count; i++)
                list.Add(string.Format("{0}({1})", ms.DeviceSystems[i].DSID, ms.DeviceSystems[i].Description));
            return list.ToArray();
        }
        /// <summary>
        /// 获得子设备系统的信息，信息中每个由，分割
        /// 子设备系统信息格式为:子设备系统ID(子设备系统名称)
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <returns>信息</returns>
        public string[] GetSubDeviceSystemInfo(ushort appid, ushort dsid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            // Looks up the device system within the monitor system already found; a miss at either
            // level returns null.
            IDeviceSystemBase dvsystem = GetDeviceSystem(ms, dsid);
            if (dvsystem == null) return null;

            List<string> list = new List<string>();
            for (int i = 0; i < dvsystem.SubDeviceSystems.Count; i++)
                list.Add(string.Format("{0}({1})", dvsystem.SubDeviceSystems[i].SSID, dvsystem.SubDeviceSystems[i].Description));
            return list.ToArray();
        }
        /// <summary>
        /// 获得设备的信息，信息中每个由，分割
        /// 设备信息格式为:设备ID(设备名称)
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <returns>信息</returns>
        public string[] GetDeviceInfo(ushort appid, ushort dsid, ushort ssid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            ISubDeviceSystemBase subdvsystem = GetSubDeviceSystem(ms, dsid, ssid);
            if (subdvsystem == null) return null;

            List<string> list = new List<string>();
            // Rows use DeviceName rather than Description, e.g. DID 12 named Pump gives
            // "12(Pump)".
            for (int i = 0; i < subdvsystem.Devices.Count; i++)
                list.Add(string.Format("{0}({1})", subdvsystem.Devices[i].DID, subdvsystem.Devices[i].DeviceName));
            return list.ToArray();
        }
        /// <summary>
        /// 获得设备DI DO格式子设备信息，信息中没个信息由，分割
        /// DI和DO子设备信息格式为:DO子设备ID,类型,功能描述
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns>信息</returns>
        public string[] GetDIDOSubdeviceInfo(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            // This GetDevice overload catches its own exceptions, so any failure below the monitor
            // level returns null here.
            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            List<string> list = new List<string>();
            // DI rows come first, then DO rows. The third field is UnitName for DI and DoType for
            // DO, e.g. DI SDID 2 gives "2,<type>,<unit>,<description>". Fields are joined with
            // plain commas and nothing is escaped, so a comma inside a description adds fields
            // when a row is split.
            for (int i = 0; i < device.DIDevices.Count; i++)
                list.Add(device.DIDevices[i].SDID.ToString() + "," +
                           device.DIDevices[i].DeviceType.ToString() + "," +
                           device.DIDevices[i].UnitName + "," +
                           device.DIDevices[i].FunctionDescription);
            for (int i = 0; i < device.DODevices.Count; i++)
                list.Add(device.DODevices[i].SDID.ToString() + "," +
                           device.DODevices[i].DeviceType.ToString() + "," +
                           device.DODevices[i].DoType.ToString() + "," +
                           device.DODevices[i].FunctionDescription);
            return list.ToArray();
        }
        /// <summary>
        /// 获得设备AI AO格式子设备信息，信息中没个信息由，分割
        /// AI和AO子设备信息格式为:AI子设备ID,类型,单位,功能描述
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns>信息</returns>
        public string[] GetAIAOSubdeviceInfo(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            List<string> list = new List<string>();
            // AI rows come first, then AO rows; both use UnitName as the third field.
            for (int i = 0; i < device.AIDevices.Count; i++)
                list.Add(device.AIDevices[i].SDID.ToString() + "," +
                           device.AIDevices[i].DeviceType.ToString() + "," +
                           device.AIDevices[i].UnitName + "," +
                           device.AIDevices[i].FunctionDescription);
            for (int i = 0; i < device.AODevices.Count; i++)
                list.Add(device.AODevices[i].SDID.ToString() + "," +
                           device.AODevices[i].DeviceType.ToString() + "," +
                           device.AODevices[i].UnitName + "," +
                           device.AODevices[i].FunctionDescription);
            return list.ToArray();
        }
        /// <summary>
        /// 获得设备SI SO格式子设备信息，信息中没个信息由，分割
        /// SI和SO子设备信息格式为:SI子设备ID,类型,流类型,功能描述
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns>信息</returns>
        public string[] GetSISOSubdeviceInfo(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            List<string> list = new List<string>();
            // SI rows come first, then SO rows; the third field is the StreamType text for both.
            for (int i = 0; i < device.SIDevices.Count; i++)
                list.Add(device.SIDevices[i].SDID.ToString() + "," +
                           device.SIDevices[i].DeviceType.ToString() + "," +
                           device.SIDevices[i].StreamType.ToString() + "," +
                           device.SIDevices[i].FunctionDescription);
            for (int i = 0; i < device.SODevices.Count; i++)
                list.Add(device.SODevices[i].SDID.ToString() + "," +
                           device.SODevices[i].DeviceType.ToString() + "," +
                           device.SODevices[i].StreamType.ToString() + "," +
                           device.SODevices[i].FunctionDescription);
            return list.ToArray();
        }
        /// <summary>
        /// 获得设备DI DO格式子设备
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns></returns>
        public List<IBaseDevice> GetDIDOSubdevices(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            // The returned list is new, so adding or removing entries in it leaves the device's
            // own DI and DO lists unchanged. Its entries are the device's sub-device objects
            // themselves, DI first, then DO.
            List<IBaseDevice> list = new List<IBaseDevice>();
            for (int i = 0; i < device.DIDevices.Count; i++)
                list.Add(device.DIDevices[i]);
            for (int i = 0; i < device.DODevices.Count; i++)
                list.Add(device.DODevices[i]);
            return list;
        }
        /// <summary>
        /// 获得设备AI AO格式子设备
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns></returns>
        public List<IBaseDevice> GetAIAOSubdevices(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            // AI entries first, then AO; like the other Subdevices methods, this returns null
            // rather than an empty list when a lookup fails.
            List<IBaseDevice> list = new List<IBaseDevice>();
            for (int i = 0; i < device.AIDevices.Count; i++)
                list.Add(device.AIDevices[i]);
            for (int i = 0; i < device.AODevices.Count; i++)
                list.Add(device.AODevices[i]);
            return list;
        }
        /// <summary>
        /// 获得设备SI SO格式子设备
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns></returns>
        public List<IBaseDevice> GetSISOSubdevices(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            // SI entries first, then SO.
            List<IBaseDevice> list = new List<IBaseDevice>();
            for (int i = 0; i < device.SIDevices.Count; i++)
                list.Add(device.SIDevices[i]);
            for (int i = 0; i < device.SODevices.Count; i++)
                list.Add(device.SODevices[i]);
            return list;
        }
        /// <summary>
        /// 获得所有输出子设备信息。信息中没个信息由，分割
        /// 输出子设备信息格式为:子设备ID,类型,DO类型,功能描述
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns>信息</returns>
        public string[] GetAllOutputSubdeviceInfo(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            // Output rows are DO, then AO, then SO. The third field depends on the kind: DoType
            // for DO, UnitName for AO and StreamType for SO.
            List<string> list = new List<string>();
            for (int i = 0; i < device.DODevices.Count; i++)
                list.Add(device.DODevices[i].SDID.ToString() + "," +
                           device.DODevices[i].DeviceType.ToString() + "," +
                           device.DODevices[i].DoType.ToString() + "," +
                           device.DODevices[i].FunctionDescription);
            for (int i = 0; i < device.AODevices.Count; i++)
                list.Add(device.AODevices[i].SDID.ToString() + "," +
                           device.AODevices[i].DeviceType.ToString() + "," +
                           device.AODevices[i].UnitName + "," +
                           device.AODevices[i].FunctionDescription);
            for (int i = 0; i < device.SODevices.Count; i++)
                list.Add(device.SODevices[i].SDID.ToString() + "," +
                           device.SODevices[i].DeviceType.ToString() + "," +
                           device.SODevices[i].StreamType.ToString() + "," +
                           device.SODevices[i].FunctionDescription);
            return list.ToArray();
        }
        /// <summary>
        /// 获得所有输入子设备信息。信息中每个信息由，分割
        /// 输入子设备信息格式为:子设备ID,类型,单位或流类型,功能描述
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns>信息</returns>
        public string[] GetAllInputSubdeviceInfo(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            IMonitorSystemBase ms = GetMonitorSystem(this, appid);
            if (ms == null) return null;

            IDevice device = GetDevice(ms, dsid, ssid, deviceid);
            if (device == null) return null;

            // Input rows are DI, then AI, then SI; the third field is UnitName for DI and AI and
            // StreamType for SI.
            List<string> list = new List<string>();
            for (int i = 0; i < device.DIDevices.Count; i++)
                list.Add(device.DIDevices[i].SDID.ToString() + "," +
                           device.DIDevices[i].DeviceType.ToString() + "," +
                           device.DIDevices[i].UnitName + "," +
                           device.DIDevices[i].FunctionDescription);
            for (int i = 0; i < device.AIDevices.Count; i++)
                list.Add(device.AIDevices[i].SDID.ToString() + "," +
                           device.AIDevices[i].DeviceType.ToString() + "," +
                           device.AIDevices[i].UnitName + "," +
                           device.AIDevices[i].FunctionDescription);
            for (int i = 0; i < device.SIDevices.Count; i++)
                list.Add(device.SIDevices[i].SDID.ToString() + "," +
                           device.SIDevices[i].DeviceType.ToString() + "," +
                           device.SIDevices[i].StreamType.ToString() + "," +
                           device.SIDevices[i].FunctionDescription);
            return list.ToArray();
        }

        /// <summary>
        /// 获得所有输入输出子设备的信息
        /// 输出子设备信息格式为:子设备ID,类型,DO类型,功能描述
        /// 输入子设备信息格式为:子设备ID,类型,单位或流类型,功能描述
        /// </summary>
        /// <param name="DMID">监控ID</param>
        /// <param name="DSID">设备系统ID</param>
        /// <param name="SSID">子设备系统ID</param>
        /// <param name="DeviceID">设备ID</param>
        /// <returns>信息</returns>
        public string[] GetAllSubdeviceInfo(ushort appid, ushort dsid, ushort ssid, ushort deviceid)
        {
            // Inputs are listed before outputs. A null from either call, meaning a lookup failed
            // at some level, is skipped, so this returns an empty array rather than null when the
            // IDs do not resolve. Each call repeats the full lookup.
            List<string> list = new List<string>();
            string[] info = null;
            info = GetAllInputSubdeviceInfo(appid, dsid, ssid, deviceid);
            if (info != null) list.AddRange(info);

            info = GetAllOutputSubdeviceInfo(appid, dsid, ssid, deviceid);
            if (info != null) list.AddRange(info);
            return list.ToArray();
        }
		public void Clear()
        {
			// Walks from the end and blanks the slot at the same index in monitorsystems and
			// assemblys, then empties all three lists. The loop needs assemblys to be at least as
			// long as monitorsystems.
			for (int i = monitorsystems.Count - 1; i >= 0; i--)
            {
				monitorsystems[i] = null;
                    assemblys[i] = null;

            }
			monitorsystems.Clear();
            assemblys.Clear();
            appids.Clear();
            GC.Collect();
        }
		public void RemoveAt(int index)
        {
			// Removes the same index from all three lists. An index outside monitorsystems throws
			// ArgumentOutOfRangeException from the first call, before the other two lists change.
			monitorsystems.RemoveAt(index);
            assemblys.RemoveAt(index);
            appids.RemoveAt(index);
        }
        /// <summary>
        /// Returns false when the DLL cannot be loaded or holds no plug-in type; nothing is added.
        /// </summary>
        public bool Add(int appid, string dll)
        {
			IMonitorSystemBase ms = null;
            Assembly classlib = null;
            String monitorsystemnamespace = "";
            try
            {
                // LoadFile needs an absolute path; a missing file, a relative path or an invalid
                // image throws here and becomes false.
                classlib = Assembly.LoadFile(dll);
            }
            catch { return false; }
            if (classlib == null) return false;

            // The plug-in type is found from the file name: "Plugin.dll" is searched for the type
            // "Plugin.MonitorSystem", and no other type name in the assembly is tried.
            monitorsystemnamespace = System.IO.Path.GetFileNameWithoutExtension(dll) + ".MonitorSystem";
            Type type = classlib.GetType(monitorsystemnamespace);
            if (type == null)
            {
                classlib = null;
                return false;
            }
            String xmlpath = System.Windows.Forms.Application.StartupPath;
            // For appid 5 the folder is "<startup>\iotmonitorset5", whether or not StartupPath
            // ends in a backslash.
            if (xmlpath.Substring(xmlpath.Length - 1) != "\\")
                xmlpath += "\\iotmonitorset" + appid.ToString();
            else
                xmlpath += "iotmonitorset" + appid.ToString();
            // The plug-in type needs a public constructor taking one string, the full path to
            // monitorSystem.iot in the per-appid folder. A missing constructor, an exception
            // inside it, or a type that does not implement IMonitorSystemBase throws here or on
            // the cast below. These are not caught, so Add throws instead of returning false.
            object o = Activator.CreateInstance(type, new object[] { xmlpath + "\\monitorSystem.iot" });
            ms = (IMonitorSystemBase)o;

            // The entries are appended only after construction succeeded, so the three lists grow
            // together and stay aligned. The same appid can be added more than once, and
            // FindSmartHomeByAppid then returns the earliest.
            monitorsystems.Add(ms);
            assemblys.Add(classlib);
            appids.Add(appid);
            return true;
        }
    }
}
