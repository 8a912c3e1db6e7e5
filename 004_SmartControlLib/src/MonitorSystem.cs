/*
 * Models a three-level tree in which a monitor system holds device systems, each device system
 * holds sub device systems, and each of those holds devices, and stores that tree in a binary
 * layout. Each level writes its own scalar fields and then a ushort child count followed by each
 * child in list order, so reading repeats exactly the same sequence and rebuilds children with
 * their parent as owner. MonitorSystemBase adds the file and byte-array entry points and a deep
 * copy that round-trips through those bytes. Clear cascades from the top level down to the
 * devices, and CommType and bServer never enter the stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace SmartControlLib
{
    /// <summary>
    /// Both stream methods must read and write the same fields in the same order, because the tree
    /// layout has no field tags and relies purely on position.
    /// </summary>
    public interface IWriteReadInterface
    {
        void ReadFromStream(BinaryReader br);
        void WriteToStream(BinaryWriter bw);

        void ReadFromBuffer(byte[] buffer);
        byte[] GetBytes();
    }

    /// <summary>
    /// Top of the tree: it owns the device system list, the file it loads from and saves to, and
    /// connection settings that live only in memory.
    /// </summary>
    public interface IMonitorSystemBase :IWriteReadInterface
    {
        //读写
        List<IDeviceSystemBase> DeviceSystems { get; set; }
        void Clear();
        void ReadFromFile(string filename);
        void SaveToFile();

        CommMode CommType { get; set; }

        bool bServer { get; set; }
        string FileName { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        string Description { get; set; }
        ushort DMID { get; set; }

        int Tag { get; set; }

        IMonitorSystemBase Copy();

        IMonitorSystemMethod iMonitorSystemMethod { get; set; }

        //创建新的设备系统
        IDeviceSystemBase NewDeviceSystem();
    }

    /// <summary>
    /// Middle level of the tree; owner points back to the monitor system that holds it.
    /// </summary>
    public interface IDeviceSystemBase : IWriteReadInterface
    {
        void Clear();

        //线上层拥有者
        IMonitorSystemBase owner { get; set; }

        ushort DMID { get; set; }
        List<ISubDeviceSystemBase> SubDeviceSystems { get; set; }

        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }

        int Tag { get; set; }

        string Description { get; set; }
        ushort DSID { get; set; }

        /// <summary>
        /// Returns the concrete class rather than the interface, unlike the other factory members.
        /// </summary>
        SubDeviceSystemBase NewSubDeviceSystem();
    }

    /// <summary>
    /// Lowest container level; it holds the IDevice instances, and owner points back to the device
    /// system that holds it.
    /// </summary>
    public interface ISubDeviceSystemBase : IWriteReadInterface
    {
        void Clear();

        List<IDevice> Devices { get; set; }
        IDeviceSystemBase owner { get; set; }

        string Description { get; set; }
        string ParentDescription { get; set; }
        ushort DSID { get; set; }
        ushort SSID { get; set; }

        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }

        int Tag { get; set; }

        IDevice NewDevice();
    }


    /// <summary>
    /// Root of the object tree. The constructor loads the structure from disk, and SaveToFile
    /// writes it back.
    /// </summary>
    public class MonitorSystemBase : IMonitorSystemBase
    {
        #region 继承来的
        //设备系统
        List<IDeviceSystemBase> deviceSystems;
        CommMode commmode;
        bool bserver;
        double x;
        double y;
        double z;
        string description;
        ushort dmid;

        int tag;

        IMonitorSystemMethod _iMonitorSystemMethod;

        public List<IDeviceSystemBase> DeviceSystems
        {
            get { return deviceSystems; }
            set { deviceSystems = value; }
        }

        //通信方式
        public CommMode CommType
        {
            get { return commmode; }
            set { commmode = value; }
        }

        public bool bServer
        {
            get { return bserver; }
            set { bserver = value; }
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 监控系统描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// 监控系统ID
        /// </summary>
        public ushort DMID
        {
            get { return dmid; }
            set { dmid = value; }
        }

        public int Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public IMonitorSystemMethod iMonitorSystemMethod
        {
            get { return _iMonitorSystemMethod; }
            set { _iMonitorSystemMethod = value; }
        }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_filename">系统结构文件名</param>
        public MonitorSystemBase(string _filename)
        {
            // FileName and the list must be set before ReadFromFile, because reading replaces the
            // list contents and clearing walks the list.
            FileName = _filename;
            Description = "";
            DeviceSystems = new List<IDeviceSystemBase>();

            // CommType and bServer are set after the file is read and are not part of the stream,
            // so a freshly loaded system always starts as SHAREMEMORY with bServer true.
            ReadFromFile(FileName);
            CommType = CommMode.SHAREMEMORY;
            bserver = true;
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~MonitorSystemBase()
        {
            // Runs at finalization and walks the whole tree through the children's Clear methods.
            Clear();
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Each child clears its own descendants before the list itself is emptied, so Clear
            // cascades down to the devices.
            for (int i = DeviceSystems.Count - 1; i >= 0; i--)
            {
                DeviceSystems[i].Clear();
            }
            DeviceSystems.Clear();
        }

        /// <summary>
        ///  从文件中读取系统结构
        /// </summary>
        /// <param name="filename">文件名</param>
        public void ReadFromFile(string filename)
        {
            // A missing file, which includes the empty name that Copy passes, yields an empty tree
            // rather than an error.
            if (!File.Exists(filename))
            {
                Clear();
            }
            else
            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs, Encoding.UTF8);
                    // Any exception during reading is caught and ignored, so a file that fails
                    // partway leaves the tree holding whatever was read before the failure.
                    ReadFromStream(br);
                    br.Close();
                    br.Dispose();
                    fs.Close();
                    fs.Dispose();
                }
                catch
                {
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }
            }
        }

        /// <summary>
        /// 保存系统结构到文件中
        /// </summary>
        public void SaveToFile()
        {
            //没有文件名，直接退出
            if (FileName == "" || FileName == null) return;
            // FileMode.Create truncates an existing file, so the whole tree is rewritten each
            // time. Failures are caught and ignored like in ReadFromFile.
            FileStream fs = null;
            try
            {
                fs = new FileStream(FileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8);
                WriteToStream(bw);
                bw.Close();
                bw.Dispose();
                fs.Close();
                fs.Dispose();
            }
            catch
            {
            }
            finally
            {
                if (fs != null) fs.Dispose();
            }
        }


        /// <summary>
        /// 从数据流中读取系统
        /// </summary>
        /// <param name="br"></param>
        public void ReadFromStream(BinaryReader br)
        {
            // Old device systems are dropped before reading, so loading replaces the tree instead
            // of appending to it.
            DeviceSystems.Clear();

            // The field order here must match WriteToStream: DMID, Description, X, Y, Z, Tag, then
            // the count and the device systems.
            DMID = StreamReadWrite.ReadShort(br);
            Description = StreamReadWrite.ReadString(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);

            Tag = StreamReadWrite.ReadInt(br);

            // The count is a ushort, so the layout can describe at most 65535 device systems.
            ushort count = StreamReadWrite.ReadShort(br);
            for (int i = 0; i < count; i++)
            {
                // Each child is created with this instance as owner before it reads its own fields
                // from the same reader.
                IDeviceSystemBase iroad = new DeviceSystemBase(this);
                iroad.ReadFromStream(br);
                DeviceSystems.Add(iroad);
            }
        }

        /// <summary>
        /// 保存系统到数据流
        /// </summary>
        /// <param name="bw"></param>
        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteShort(bw, DMID);
            StreamReadWrite.WriteString(bw, Description);

            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);

            StreamReadWrite.WriteInt(bw, Tag);

            // The count is written before the children so that ReadFromStream knows how many
            // DeviceSystemBase records follow.
            StreamReadWrite.WriteShort(bw, (ushort)DeviceSystems.Count);
            for (int i = 0; i < DeviceSystems.Count; i++)
            {
                IDeviceSystemBase iroad = DeviceSystems[i];
                iroad.WriteToStream(bw);
            }
        }

        public byte[] GetBytes()
        {
            // Serializes the whole tree, including all device systems, sub device systems and
            // devices, into one byte array in the same layout as the file.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            WriteToStream(bw);
            ms.Position = 0;
            // ToArray copies the full written contents whatever Position holds.
            byte[] buffer = ms.ToArray();
            bw.Close();
            return buffer;
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            // Trailing bytes after the last expected record are never read.
            MemoryStream ms = new MemoryStream(buffer);
            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms, Encoding.UTF8);
            ReadFromStream(br);
            br.Close();
            ms.Dispose();
        }

        /// <summary>
        /// 复制一份
        /// </summary>
        /// <returns></returns>
        public IMonitorSystemBase Copy()
        {
            // The empty file name makes the constructor skip file loading, so the new instance
            // starts with an empty tree before the buffer is read.
            IMonitorSystemBase iSystem = new MonitorSystemBase("");
            byte[] buffer = this.GetBytes();
            // Rebuilding from bytes gives the copy its own child objects whose owner links point
            // at the copy, not at this instance.
            iSystem.ReadFromBuffer(buffer);
            // These values are applied after ReadFromBuffer. bServer, CommType and FileName are
            // not carried in the stream, so they would otherwise keep the constructor defaults.
            // iMonitorSystemMethod is not copied.
            iSystem.bServer = this.bServer;
            iSystem.CommType = this.CommType;
            iSystem.Description = this.description;
            iSystem.DMID = this.DMID;
            iSystem.FileName = this.FileName;
            return iSystem;
        }

        /// <summary>
        /// Creates a device system owned by this monitor and stamped with its DMID, but does not
        /// add it to DeviceSystems; the caller must add it.
        /// </summary>
        public IDeviceSystemBase NewDeviceSystem()
        {
            IDeviceSystemBase disb = new DeviceSystemBase(this);
            disb.DMID = this.DMID;
            return disb;
        }

        public override string ToString()
        {
            // For example, DMID 3 with description "Plant" gives "3 - Plant".
            return string.Format("{0} - {1}", DMID, Description);
        }
    }


    //设备系统
    public class DeviceSystemBase : IDeviceSystemBase
    {
        #region 继承来的

        /// <summary>
        /// Back-reference to the parent, set by the constructor; ReadFromStream and NewDeviceSystem
        /// in the monitor both pass the monitor itself.
        /// </summary>
        IMonitorSystemBase _owner;
        //监控ID
        ushort dmid;
        //子设备系统
        List<ISubDeviceSystemBase> subDeviceSystems;

        double x;
        double y;
        double z;

        int tag;

        string description;
        ushort dsid;

        /// <summary>
        /// 所属监控系统
        /// </summary>
        public IMonitorSystemBase owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// 系统ID
        /// </summary>
        public ushort DMID
        {
            get { return dmid; }
            set { dmid = value; }
        }

        /// <summary>
        /// 子设备系统
        /// </summary>
        public List<ISubDeviceSystemBase> SubDeviceSystems
        {
            get { return subDeviceSystems; }
            set { subDeviceSystems = value; }
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        public int Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public ushort DSID
        {
            get { return dsid; }
            set { dsid = value; }
        }
        #endregion

        /// <summary>
        /// Starts with an empty child list and a default description. The Clear call therefore has
        /// nothing to remove here.
        /// </summary>
        public DeviceSystemBase(IMonitorSystemBase owner)
        {
            this.owner = owner;
            subDeviceSystems = new List<ISubDeviceSystemBase>();
            Description = "监控设备系统";
            X = Y = Z = 0.0;
            Clear();
        }

        /// <summary>
        /// Finalization cascades Clear into the sub device systems and their devices.
        /// </summary>
        ~DeviceSystemBase()
        {
            Clear();
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Children are cleared first so that their devices are emptied before the list is
            // dropped.
            for (int i = SubDeviceSystems.Count - 1; i >= 0; i--)
            {
                SubDeviceSystems[i].Clear();
            }
            SubDeviceSystems.Clear();
        }

        #region 读取与写入到数据流
        /// <summary>
        /// Unlike the monitor level, Description comes first here, followed by DMID, DSID, X, Y, Z,
        /// Tag, the ushort count and the sub device systems.
        /// </summary>
        public void ReadFromStream(BinaryReader br)
        {
            //清除子设备系统
            SubDeviceSystems.Clear();
            Description = StreamReadWrite.ReadString(br);
            DMID = StreamReadWrite.ReadShort(br);
            DSID = StreamReadWrite.ReadShort(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);
            Tag = StreamReadWrite.ReadInt(br);

            ushort count = StreamReadWrite.ReadShort(br);
            for (int i = 0; i < count; i++)
            {
                // Sub device systems read directly after this record in the same reader, so nested
                // records appear depth-first in the stream.
                SubDeviceSystemBase sdsb = new SubDeviceSystemBase(this);
                sdsb.ReadFromStream(br);
                SubDeviceSystems.Add(sdsb);
            }
        }

        /// <summary>
        /// Must mirror ReadFromStream field for field. Changing the order or a field type here
        /// breaks reading of every existing file.
        /// </summary>
        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteString(bw, Description);
            StreamReadWrite.WriteShort(bw, DMID);
            StreamReadWrite.WriteShort(bw, DSID);
            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);
            StreamReadWrite.WriteInt(bw, Tag);

            StreamReadWrite.WriteShort(bw, (ushort)subDeviceSystems.Count);
            for (int i = 0; i < subDeviceSystems.Count; i++)
            {
                ISubDeviceSystemBase dc = subDeviceSystems[i];
                dc.WriteToStream(bw);
            }
        }

        public byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            WriteToStream(bw);
            // Closing the writer flushes it and closes the MemoryStream, and ToArray still returns
            // the contents of a closed MemoryStream.
            bw.Close();
            return ms.ToArray();
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms, Encoding.UTF8);
            ReadFromStream(br);
            br.Close();
            ms.Dispose();
        }
        #endregion

        /// <summary>
        /// Creates a sub device system owned by this device system and stamped with its DSID. It is
        /// not added to SubDeviceSystems.
        /// </summary>
        public SubDeviceSystemBase NewSubDeviceSystem()
        {
            SubDeviceSystemBase sdsb = new SubDeviceSystemBase(this);
            sdsb.DSID = this.DSID;
            return sdsb;
        }


        public override string ToString()
        {
            return string.Format("{0} - {1}", DSID, Description);
        }
    }

    /// <summary>
    /// Lowest container in the tree. Its DSID names the parent device system and its SSID names
    /// itself.
    /// </summary>
    public class SubDeviceSystemBase : ISubDeviceSystemBase
    {
        #region 继承来的
        //所属设备系统ID
        ushort dsid;

        //设备实例        
        List<IDevice> devices;

        //描述文本
        string description;
        /// <summary>
        /// Parent description text that is stored and streamed with this record.
        /// </summary>
        string parentdescription;

        //子设备系统ID
        ushort ssid;

        double x;
        double y;
        double z;

        int tag;

        IDeviceSystemBase _owner;
        /// <summary>
        /// 所属父设备系统
        /// </summary>
        public ushort DSID
        {
            get { return dsid; }
            set { dsid = value; }
        }

        /// <summary>
        /// 子设备实例
        /// </summary>
        public List<IDevice> Devices
        {
            get { return devices; }
            set { devices = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// 父设备类型描述
        /// </summary>
        public string ParentDescription
        {
            get { return parentdescription; }
            set { parentdescription = value; }
        }

        /// <summary>
        /// 子系统ID
        /// </summary>
        public ushort SSID
        {
            get { return ssid; }
            set { ssid = value; }
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        public int Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public IDeviceSystemBase owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        #endregion

        /// <summary>
        /// Devices is created here, which the null check in Clear guards against when it is not
        /// set.
        /// </summary>
        public SubDeviceSystemBase(IDeviceSystemBase owner)
        {
            this.owner = owner;
            Description = "";
            ParentDescription = "";
            Devices = new List<IDevice>();
        }

        ~SubDeviceSystemBase()
        {
            Clear();
        }

        public void Clear()
        {
            // Returns early when the device list is null; otherwise each device is cleared before
            // the list is emptied.
            if (devices == null) return;
            for (int i = Devices.Count - 1; i >= 0; i--)
            {
                Devices[i].Clear();
            }
            Devices.Clear();
        }


        #region 读取与写入到数据流
        /// <summary>
        /// Layout: Description, ParentDescription, DSID, SSID, X, Y, Z, Tag, then the ushort device
        /// count and that many device records. New devices are added to the existing Devices list.
        /// </summary>
        public void ReadFromStream(BinaryReader br)
        {
            Description = StreamReadWrite.ReadString(br);
            ParentDescription = StreamReadWrite.ReadString(br);
            DSID = StreamReadWrite.ReadShort(br);
            SSID = StreamReadWrite.ReadShort(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);
            Tag = StreamReadWrite.ReadInt(br);
            //设备数量
            ushort counts = StreamReadWrite.ReadShort(br);
            for (int i = 0; i < counts; i++)
            {
                // Each device is given this sub device system as owner and then reads its own
                // record from the same reader.
                IDevice d = new Device(this);
                d.ReadFromStream(br);
                Devices.Add(d);

            }
        }

        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteString(bw, Description);
            StreamReadWrite.WriteString(bw, ParentDescription);
            StreamReadWrite.WriteShort(bw, DSID);
            StreamReadWrite.WriteShort(bw, SSID);
            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);
            StreamReadWrite.WriteInt(bw, Tag);

            // As at the other levels, the ushort count limits the layout to 65535 devices per sub
            // device system.
            StreamReadWrite.WriteShort(bw, (ushort)Devices.Count);
            for (int i = 0; i < Devices.Count; i++)
            {
                IDevice d = Devices[i];
                d.WriteToStream(bw);
            }
        }

        public byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            WriteToStream(bw);
            bw.Close();
            return ms.ToArray();
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms, Encoding.UTF8);
            ReadFromStream(br);
            br.Close();
            ms.Dispose();
        }
        #endregion

        /// <summary>
        /// Returns a device owned by this sub device system without adding it to Devices and
        /// without setting any IDs on it.
        /// </summary>
        public IDevice NewDevice()
        {
            IDevice d = new Device(this);
            return d;
        }

        public override string ToString()
        {
            // Displays SSID, not DSID. For example, SSID 2 with description "Pump" gives "2 -
            // Pump".
            return string.Format("{0} - {1}", SSID, Description);
        }
    }



}
