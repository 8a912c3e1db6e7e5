/*
 * Models a sub-device system as plain data in three levels: the system holds a list of DeviceInfo,
 * and each DeviceInfo holds six lists of DeviceDescription, one per signal kind. Each level writes
 * its fields to a BinaryWriter through StreamReadWrite and reads them back in the same order.
 * Every list is preceded by its count as a ushort, so the binary form is these writes nested in
 * turn. The system can be turned into a byte array or a file and filled again from a file or a
 * buffer. DeviceInfo can also exchange a subset of its fields with an IotDictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace SmartControlLib
{
    /// <summary>
    /// 子设备系统
    /// </summary>
    public class iotSubDeviceSystem
    {
        /// <summary>
        /// SSID identifies this sub-device system and DSID the device system it sits in. Both are
        /// the first fields in the binary form, with DSID written first.
        /// </summary>
        public ushort SSID = 0;
        public ushort DSID = 0;
        public string description;
        public string parentdescription;
        public double X;//在ZigBee中为Network list index
        public double Y;//在ZigBee中为LocalNodeID
        public double Z;
        /// <summary>
        /// Never null after construction; ReadFromStream clears and refills it rather than
        /// replacing it.
        /// </summary>
        public List<DeviceInfo> Devices;

        public iotSubDeviceSystem()
        {
            SSID = 0;
            description = "未知子设备系统";
            parentdescription = "未定";
            X = Y = Z = 0;
            Devices = new List<DeviceInfo>();
        }
        /// <summary>
        /// Gives the same bytes that WriteToStream produces, which ReadFromBuffer accepts back.
        /// </summary>
        public byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            this.WriteToStream(bw);
            return ms.ToArray();
        }
        /// <summary>
        /// The field order here is the format: DSID, SSID, the two strings, X, Y, Z, the device
        /// count, then each device in list order. ReadFromStream must read in exactly this order.
        /// </summary>
        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteShort(bw, this.DSID);//所在的DeviceSystem
            StreamReadWrite.WriteShort(bw, this.SSID);
            StreamReadWrite.WriteString(bw, this.description);
            StreamReadWrite.WriteString(bw, this.parentdescription);
            StreamReadWrite.WriteDouble(bw, this.X);
            StreamReadWrite.WriteDouble(bw, this.Y);
            StreamReadWrite.WriteDouble(bw, this.Z);
            // The count is cast to ushort, so the format holds at most 65535 devices.
            StreamReadWrite.WriteShort(bw, (ushort)(this.Devices.Count));
            for (int i = 0; i < this.Devices.Count; i++)
            {
                this.Devices[i].WriteToStream(bw);
            }
        }
        /// <summary>
        /// FileMode.Create truncates an existing file. Any write exception gives false, and the
        /// file is closed either way.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            // The file is opened before the try, so a path that cannot be opened throws to the
            // caller instead of returning false.
            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8);
            try
            {
                this.WriteToStream(bw);
                // Closing the writer flushes it before the stream is closed; the later Dispose in
                // finally is a repeat call on a stream that is already closed.
                bw.Close(); bw.Dispose();
                fs.Close(); fs.Dispose();
                return true;
            }
            catch { return false; }
            finally { fs.Dispose(); }
        }



        /// <summary>
        /// Mirrors WriteToStream field by field and replaces the device list. Each DeviceInfo reads
        /// its own nested data, so a mismatch at any level shifts every later read.
        /// </summary>
        public void ReadFromStream(BinaryReader br)
        {
            this.DSID = StreamReadWrite.ReadShort(br);//所在的DeviceSystem
            this.SSID = StreamReadWrite.ReadShort(br);
            this.description = StreamReadWrite.ReadString(br);
            this.parentdescription = StreamReadWrite.ReadString(br);
            this.X = StreamReadWrite.ReadDouble(br);
            this.Y = StreamReadWrite.ReadDouble(br);
            this.Z = StreamReadWrite.ReadDouble(br);
            int counts = (int)StreamReadWrite.ReadShort(br);
            this.Devices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceInfo item = new DeviceInfo();
                item.ReadFromStream(br);
                this.Devices.Add(item);
            }
        }
        /// <summary>
        /// A missing file leaves this object unchanged. A read that fails midway is swallowed:
        /// fields already read keep their new values, and later ones keep their old values.
        /// </summary>
        public void ReadFromFile(string filename)
        {
            if (!File.Exists(filename))
            {
                return;
            }
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs, Encoding.UTF8);
            try
            {
                this.ReadFromStream(br);
                br.Close(); br.Dispose();
                fs.Close(); fs.Dispose();
            }
            catch { }
            finally { fs.Dispose(); }
        }
        /// <summary>
        /// Fills this object from bytes such as those from GetBytes. As with ReadFromFile, a read
        /// error is swallowed and may leave a partly updated object. A null buffer throws from the
        /// MemoryStream constructor, before the try.
        /// </summary>
        public void ReadFromBuffer(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms, Encoding.UTF8);
            try
            {
                this.ReadFromStream(br);
                br.Close(); br.Dispose();
                ms.Close(); ms.Dispose();
            }
            catch { }
        }
        /// <summary>
        /// One header line with SSID and description, then a divider, then each device's ToString
        /// on its own line.
        /// </summary>
        public override string ToString()
        {
            string li;
            li = string.Format("  子设备系统{0}-{1}", this.SSID, this.description);
            li += "\r\n╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳╳";
            for (int i = 0; i < this.Devices.Count; i++)
            {
                li += "\r\n" + this.Devices[i].ToString();
            }
            return li;
        }


    }
    /// <summary>
    /// 设备
    /// </summary>
    public class DeviceInfo
    {        
        /// <summary>
        /// SSID holds the owning sub-device system and DID this device's id; both lead its binary
        /// form.
        /// </summary>
        public ushort SSID = 0;
        public ushort DID;
        public string description;
       
        public double X;
        public double Y;
        public double Z;
        public string IEEEOrMacAddress;
        /// <summary>
        /// Memo is carried by the IotDictionary methods but not by WriteToStream or ReadFromStream.
        /// </summary>
        public string Memo;
        public List<DeviceDescription> DODevices;
        public List<DeviceDescription> DIDevices;
        public List<DeviceDescription> AODevices;
        public List<DeviceDescription> AIDevices;
        public List<DeviceDescription> SODevices;
        public List<DeviceDescription> SIDevices;
        public DeviceInfo()
        {
            DID = 0;
            description = "未知设备";
            X = Y = Z = 0;
            IEEEOrMacAddress = "";
            Memo = "";
            DODevices = new List<DeviceDescription>();
            DIDevices = new List<DeviceDescription>();
            AODevices = new List<DeviceDescription>();
            AIDevices = new List<DeviceDescription>();
            SODevices = new List<DeviceDescription>();
            SIDevices = new List<DeviceDescription>();
        }
        /// <summary>
        /// Exports only the device id, description, coordinates, address and memo; SSID and the six
        /// sub-device lists are left out. Coordinates use the invariant culture, so 1.5 is written
        /// as "1.5" on any machine.
        /// </summary>
        public IotDictionary DeviceInfoToIotDictionary()
        {
            IotDictionary iotd = new IotDictionary(SmartHomeChannel.SHFLAG);
            iotd.AddNameValue("did", DID.ToString());
            iotd.AddNameValue("description", this.description);
            iotd.AddNameValue("x", X.ToString(CultureInfo.InvariantCulture));
            iotd.AddNameValue("y", Y.ToString(CultureInfo.InvariantCulture));
            iotd.AddNameValue("z", Z.ToString(CultureInfo.InvariantCulture));
            iotd.AddNameValue("ieeeormacaddress", IEEEOrMacAddress);
            iotd.AddNameValue("memo", Memo);
            return iotd;
        }

        /// <summary>
        /// Each key is applied only when it is present and, for numbers, only when it parses;
        /// otherwise the field keeps its value. For example, "70000" is beyond ushort, so TryParse
        /// fails and DID stays unchanged.
        /// </summary>
        public void IotDictionaryToDeviceInfo(IotDictionary iotd)
        {
            string value = iotd.GetValue("did");
            ushort did=0;
            if (value != null)
            {
                if (ushort.TryParse(value, out did)) DID = did;
            }
            value = iotd.GetValue("description");
            if (value != null)
            {
                description = value;
            }
            value = iotd.GetValue("x");
            double t = 0;
            if (value != null)
            {
                // Parsed in the invariant culture, as X is written above, so both ends agree
                // whatever their culture settings.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out t)) X = t;
            }
            value = iotd.GetValue("y");
            t = 0;
            if (value != null)
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out t)) Y = t;
            }
            value = iotd.GetValue("z");
            t = 0;
            if (value != null)
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out t)) Z = t;
            }
            value = iotd.GetValue("ieeeormacaddress");
            if (value != null)
            {
                IEEEOrMacAddress = value;
            }
            value = iotd.GetValue("memo");
            if (value != null)
            {
                Memo = value;
            }
        }
        /// <summary>
        /// The lists are written in the order DI, DO, AI, AO, SI, SO, which differs from the field
        /// declaration order; ReadFromStream reads them in this same order.
        /// </summary>
        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteShort(bw, this.SSID);
            StreamReadWrite.WriteShort(bw, this.DID);
            StreamReadWrite.WriteString(bw, this.description);

            StreamReadWrite.WriteString(bw, this.IEEEOrMacAddress);
            StreamReadWrite.WriteDouble(bw, this.X);
            StreamReadWrite.WriteDouble(bw, this.Y);
            StreamReadWrite.WriteDouble(bw, this.Z);

            StreamReadWrite.WriteShort(bw, (ushort)DIDevices.Count);
            for (int i = 0; i < this.DIDevices.Count; i++)
            {
                this.DIDevices[i].WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)DODevices.Count);
            for (int i = 0; i < this.DODevices.Count; i++)
            {
                this.DODevices[i].WriteToStream(bw);
            }

            StreamReadWrite.WriteShort(bw, (ushort)AIDevices.Count);
            for (int i = 0; i < this.AIDevices.Count; i++)
            {
                this.AIDevices[i].WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)AODevices.Count);
            for (int i = 0; i < this.AODevices.Count; i++)
            {
                this.AODevices[i].WriteToStream(bw);
            }

            StreamReadWrite.WriteShort(bw, (ushort)SIDevices.Count);
            for (int i = 0; i < this.SIDevices.Count; i++)
            {
                this.SIDevices[i].WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)SODevices.Count);
            for (int i = 0; i < this.SODevices.Count; i++)
            {
                this.SODevices[i].WriteToStream(bw);
            }
        }
        /// <summary>
        /// Each list is cleared before it is filled, so reading replaces the old sub-devices. A
        /// count of zero leaves that list empty.
        /// </summary>
        public void ReadFromStream(BinaryReader br)
        {
            this.SSID = StreamReadWrite.ReadShort(br);
            this.DID = StreamReadWrite.ReadShort(br);
            this.description = StreamReadWrite.ReadString(br);
           
            this.IEEEOrMacAddress = StreamReadWrite.ReadString(br);
            this.X = StreamReadWrite.ReadDouble(br);
            this.Y = StreamReadWrite.ReadDouble(br);
            this.Z = StreamReadWrite.ReadDouble(br);

            int counts = (int)StreamReadWrite.ReadShort(br);
            DIDevices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceDescription dt = new DeviceDescription();
                dt.ReadFromStream(br);
                DIDevices.Add(dt);
            }
            counts = (int)StreamReadWrite.ReadShort(br);
            DODevices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceDescription dt = new DeviceDescription();
                dt.ReadFromStream(br);
                DODevices.Add(dt);
            }

            counts = (int)StreamReadWrite.ReadShort(br);
            AIDevices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceDescription dt = new DeviceDescription();
                dt.ReadFromStream(br);
                AIDevices.Add(dt);
            }
            counts = (int)StreamReadWrite.ReadShort(br);
            AODevices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceDescription dt = new DeviceDescription();
                dt.ReadFromStream(br);
                AODevices.Add(dt);
            }

            counts = (int)StreamReadWrite.ReadShort(br);
            SIDevices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceDescription dt = new DeviceDescription();
                dt.ReadFromStream(br);
                SIDevices.Add(dt);
            }
            counts = (int)StreamReadWrite.ReadShort(br);
            SODevices.Clear();
            for (int i = 0; i < counts; i++)
            {
                DeviceDescription dt = new DeviceDescription();
                dt.ReadFromStream(br);
                SODevices.Add(dt);
            }
        }
        /// <summary>
        /// A header with DID, description and address, then every sub-device line in the same kind
        /// order the stream uses, between two dividers.
        /// </summary>
        public override string ToString()
        {
            string li;
            li = string.Format("    设备{0}-{1}({2})", this.DID, this.description, this.IEEEOrMacAddress);
            li += "\r\n────────────────────────";
            for (int i = 0; i < this.DIDevices.Count; i++) li += "\r\n    " + this.DIDevices[i].ToString();
            for (int i = 0; i < this.DODevices.Count; i++) li += "\r\n    " + this.DODevices[i].ToString();
            for (int i = 0; i < this.AIDevices.Count; i++) li += "\r\n    " + this.AIDevices[i].ToString();
            for (int i = 0; i < this.AODevices.Count; i++) li += "\r\n    " + this.AODevices[i].ToString();
            for (int i = 0; i < this.SIDevices.Count; i++) li += "\r\n    " + this.SIDevices[i].ToString();
            for (int i = 0; i < this.SODevices.Count; i++) li += "\r\n    " + this.SODevices[i].ToString();
            li += "\r\n────────────────────────\r\n";
            return li; 
        }
    }
    /// <summary>
    /// Describes one signal point of a device. It carries fields for every kind, and which ones
    /// matter depends on deviceType, such as dotPlace, Min and Max for analog points or streamType
    /// for streams.
    /// </summary>
    public class DeviceDescription
    {
        public DeviceType deviceType;
        public ushort DID = 0;
        public ushort SDID;
        public string unit;
        public string description;
        public string operation;
        
        //数字采集和输出的参数
        public StreamType streamType;
        //数字输入的参数
        public DOType doType;
        //模拟量采集和输出的参数
        public byte dotPlace;
        public double Min, Max;       
        //通用参数
       
        public double X, Y, Z;   
    
     
        /// <summary>
        /// The defaults mark the point as unknown in kind and stream type, normally open, with two
        /// decimal places and a zero range.
        /// </summary>
        public DeviceDescription()
        {
           
            deviceType = DeviceType.Unknow;
            SDID = 0;
          
            unit = "";
            description = "功能不详";
           
            operation = "";
           
            streamType = StreamType.Unknow ;
            doType = DOType.Open;
            dotPlace = 2;
            Min = Max = 0;
           
            X = Y = Z = 0;

           
           
        }   
        /// <summary>
        /// Writes in a fixed order that ReadFromStream matches; enums are written as ints and
        /// dotPlace as a single byte. Any exception is caught here, so the caller carries on as if
        /// the write succeeded.
        /// </summary>
        public void WriteToStream(BinaryWriter bw)
        {
            try
            {
                // The enum is first cast to its byte value, then widened for WriteInt, so SO is
                // written as 5 and Unknow as 99.
                StreamReadWrite.WriteInt(bw, (byte)deviceType);
                StreamReadWrite.WriteShort(bw, this.DID);
                StreamReadWrite.WriteShort(bw, this.SDID);
                StreamReadWrite.WriteString(bw, this.unit);
                StreamReadWrite.WriteString(bw, this.description);
                StreamReadWrite.WriteString(bw, this.operation);
                StreamReadWrite.WriteInt(bw, (byte) this.doType);
                StreamReadWrite.WriteInt(bw, (byte) this.streamType);
                StreamReadWrite.WriteByte(bw, this.dotPlace);
                StreamReadWrite.WriteDouble(bw, this.Min);
                StreamReadWrite.WriteDouble(bw, this.Max);
                StreamReadWrite.WriteDouble(bw, this.X);
                StreamReadWrite.WriteDouble(bw, this.Y);
                StreamReadWrite.WriteDouble(bw, this.Z);
                 
            }
            catch { }
        }

        /// <summary>
        /// Any exception is caught, so fields read before the failure keep their new values and the
        /// rest keep their old ones.
        /// </summary>
        public void ReadFromStream(BinaryReader br)
        {
            try
            {
                // The stored int is narrowed to byte before the enum cast. 5 gives SO, and a
                // number with no enum member still becomes an enum value without error.
                this.deviceType = (DeviceType)((byte)StreamReadWrite.ReadInt(br));
                this.DID = StreamReadWrite.ReadShort(br);
                this.SDID = StreamReadWrite.ReadShort(br);
                this.unit = StreamReadWrite.ReadString(br);
                this.description = StreamReadWrite.ReadString(br);
                this.operation = StreamReadWrite.ReadString(br);
                this.doType = (DOType)((byte)StreamReadWrite.ReadInt(br));
                this.streamType = (StreamType)((byte)StreamReadWrite.ReadInt(br));
              
                this.dotPlace = StreamReadWrite.ReadByte(br);
                this.Min = StreamReadWrite.ReadDouble(br);
                this.Max = StreamReadWrite.ReadDouble(br);
                this.X = StreamReadWrite.ReadDouble(br);
                this.Y = StreamReadWrite.ReadDouble(br);
                this.Z = StreamReadWrite.ReadDouble(br);
            }
            catch { }
        }


        /// <summary>
        /// Gives kind, SDID, description and operation. For example, a DO point with SDID 3,
        /// description "Lamp" and an empty operation prints as "DO3-Lamp()".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}{1}-{2}({3})", this.deviceType, this.SDID, this.description, this.operation);

           

        }
    }
}
