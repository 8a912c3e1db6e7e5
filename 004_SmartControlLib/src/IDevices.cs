/*
 * Defines three device records, for digital input, digital output and analog input, which share
 * position, type, parent and sub IDs, tag, unit name, descriptions and black/white list strings,
 * and each add their own state. Setters of that state raise a change event only when the stored
 * value actually differs, and each event carries the device and a single new value. Each class
 * writes its fields to a binary stream in a fixed order and reads them back in that same order
 * through StreamReadWrite. GetBytes and ReadFromBuffer hand the whole object to StreamReadWrite.
 * Loading writes the backing fields directly, so it never raises change events.
 */
using System;
using System.Globalization;

namespace SmartControlLib
{
    /// <summary>
    /// 顶层DI设备
    /// 256个子设备单元（子设备ID值范围：0~255）
    /// 每个子设备包含4个DI数字量
    /// 父ID : 0~63
    /// 子ID : 0~255
    /// </summary>
    public class DeviceDI :   IDeviceDI
    {
        #region 基础属性
        private double x;
        public double X
        {
            get { return x; }
            set { x = value; }
        }
        private double y;
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        private double z;
        public double Z
        {
            get { return z; }
            set { z = value; }
        }
        private DeviceType devicetype;
        public DeviceType DeviceType
        {
            get { return devicetype; }
            set { devicetype = value; }
        }

        /// <summary>
        /// The setters store any UInt16, and nothing here checks the 0~63 and 0~255 ranges in the
        /// summary. Both IDs are serialized with WriteShort/ReadShort.
        /// </summary>
        private UInt16 parentid;
        public UInt16 ParentID
        {
            get { return parentid; }
            set { parentid = value; }
        }

        private UInt16 id;
        public UInt16 SDID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Opaque integer that is carried through serialization unchanged and not read anywhere
        /// else in this class.
        /// </summary>
        private int tag;
        public int Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        public string unitname = "";
        public string UnitName
        {
            get { return unitname; }
            set { unitname = value; }
        }
        private string functiondescription;
        public string FunctionDescription
        {
            get { return functiondescription; }
            set { functiondescription = value; }
        }
        private string controldescription;
        public string ControlDescription
        {
            get { return controldescription; }
            set { controldescription = value; }
        }
       
        #endregion

        #region 特有属性

        /// <summary>
        /// Backing field for the input state. ReadFromStream assigns it directly, so a loaded value
        /// does not notify subscribers.
        /// </summary>
        private bool hassignal;
        public bool HasSignal
        {
            get
            {
                return hassignal;
            }
            set
            {
                // Writing the same value again raises nothing. If polling sets true, true and then
                // false, subscribers see two events, one for each true/false transition.
                if(this.hassignal != value)
                {
                    this.hassignal = value;
                    // With no subscribers the event is null and the change is only stored.
                    // Otherwise handlers get the device and the new state.
                    if (OnDigitalDataChanged != null)
                        OnDigitalDataChanged(new DataChangedEventArgs<bool>(this, this.hassignal));
                }
            }
        }
        private string pictureoff;
        public string PictureOFF
        {
            get
            {
                return pictureoff;
            }
            set
            {
                pictureoff = value;
            }
        }
        private string pictureon;
        public string PictureON
        {
            get 
            { 
                return pictureon; 
            }
            set 
            { 
                pictureon = value; 
            }
        }

        /// <summary>
        /// Free-form list strings that are only stored and serialized here. They are the last two
        /// fields of the stream layout.
        /// </summary>
        private string blacklist;
        public string Blacklist
        {
            get
            {
                return blacklist;
            }
            set
            {
                blacklist = value;
            }
        }

        private string whitelist;
        public string Whitelist
        {
            get
            {
                return whitelist;
            }
            set
            {
                whitelist = value;
            }
        }

        /// <summary>
        /// Every string field gets a value, and FunctionDescription gets a default label, so a
        /// fresh device can be written out without null strings.
        /// </summary>
        public DeviceDI()
        {
            devicetype = DeviceType.DI;
            functiondescription = "DI子设备";
            SDID = 0;  
            PictureOFF = "";
            PictureON = "";
            UnitName = "";
            controldescription = "";
            blacklist = "";
            whitelist = "";
            // The chained assignment sets Z, then Y, then X to 0.
            this.z = this.y = this.x = 0;
        }

        /// <summary>
        /// The field order must exactly mirror WriteToStream. Any added, removed or reordered field
        /// shifts every later read and corrupts the rest of the record.
        /// </summary>
        public void ReadFromStream(System.IO.BinaryReader br)
        {
            int tempdevicetype = StreamReadWrite.ReadInt(br);
            // The type is stored as an int but passes through a byte on both sides, so only values
            // 0~255 round-trip intact.
            devicetype = (DeviceType)(byte)tempdevicetype;
            parentid = StreamReadWrite.ReadShort(br);
            id = StreamReadWrite.ReadShort(br);
            tag = StreamReadWrite.ReadInt(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);
            unitname = StreamReadWrite.ReadString(br);
            functiondescription = StreamReadWrite.ReadString(br);
            // Assigned to the field, not to HasSignal, so OnDigitalDataChanged is not fired while
            // loading.
            hassignal = StreamReadWrite.ReadBoolean(br);
            pictureoff = StreamReadWrite.ReadString(br);
            pictureon = StreamReadWrite.ReadString(br);
            controldescription = StreamReadWrite.ReadString(br);

            // Blacklist and whitelist are read last. A stream that ends after ControlDescription
            // will fail here.
            blacklist = StreamReadWrite.ReadString(br);
            whitelist = StreamReadWrite.ReadString(br);
        }
        /// <summary>
        /// Writes the layout that ReadFromStream expects: type, parent ID, sub ID, tag, X/Y/Z, unit
        /// name, function text, signal bool, two picture strings, control text, blacklist,
        /// whitelist.
        /// </summary>
        public void WriteToStream(System.IO.BinaryWriter bw)
        {
            // The enum is narrowed to a byte before it is widened to int, which matches the byte
            // cast used on read.
            StreamReadWrite.WriteInt(bw, (byte)this.devicetype);
            StreamReadWrite.WriteShort(bw, this.parentid);
            StreamReadWrite.WriteShort(bw, this.id);
            StreamReadWrite.WriteInt(bw,this.tag);
            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);
            StreamReadWrite.WriteString(bw, this.unitname);
            StreamReadWrite.WriteString(bw, this.functiondescription);
            StreamReadWrite.WriteBoolean(bw, this.hassignal);
            StreamReadWrite.WriteString(bw, this.pictureoff);
            StreamReadWrite.WriteString(bw, this.pictureon);
            StreamReadWrite.WriteString(bw, this.controldescription);

            StreamReadWrite.WriteString(bw, this.blacklist);
            StreamReadWrite.WriteString(bw, this.whitelist);
        }

        /// <summary>
        /// Serialization goes through StreamReadWrite, which receives this device.
        /// </summary>
        public byte[] GetBytes()
        {
            return StreamReadWrite.GetBytes(this);
        }

        /// <summary>
        /// Loads this instance in place from the buffer through StreamReadWrite.
        /// </summary>
        public void ReadFromBuffer(byte[] buffer)
        {
            StreamReadWrite.ReadFromBuffer(this, buffer);
        }
        #endregion

        /// <summary>
        /// Raised only by the HasSignal setter.
        /// </summary>
        public event DigitalDataChanged OnDigitalDataChanged;

        public override string ToString()
        {
            // For SDID 5 and ParentID 2 with the default descriptions this yields
            // "DI(5)-[2]-DI子设备()".
            return string.Format("{0}({1})-[{2}]-{3}({4})",devicetype,SDID,ParentID, functiondescription,controldescription);
        }

    }

    /// <summary>
    /// 顶层DO设备
    /// 256个子设备单元（子设备ID值范围：0~255）
    /// 每个子设备包含4个DO数字量
    /// 父ID : 0~63
    /// 子ID : 0~255
    /// </summary>
    public class DeviceDO :  IDeviceDO
    {
        #region 基础属性
        private double x;
        public double X
        {
            get { return x; }
            set { x = value; }
        }
        private double y;
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        private double z;
        public double Z
        {
            get { return z; }
            set { z = value; }
        }
       
        private DeviceType devicetype;
        public DeviceType DeviceType
        {
            get { return devicetype; }
            set { devicetype = value; }
        }

        /// <summary>
        /// Like DeviceDI, any UInt16 is accepted without a range check.
        /// </summary>
        private UInt16 parentid;
        public UInt16 ParentID
        {
            get { return parentid; }
            set { parentid = value; }
        }

        private UInt16 id;
        public UInt16 SDID
        {
            get { return id; }
            set { id = value; }
        }
        private int tag;
        public int Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        private string unitname;
        public string UnitName
        {
            get { return unitname; }
            set { unitname = value; }
        }
        private string functiondescription;
        public string FunctionDescription
        {
            get { return functiondescription; }
            set { functiondescription = value; }
        }
        private string controldescription;
        public string ControlDescription
        {
            get { return controldescription; }
            set { controldescription = value; }
        }

        #endregion

        #region 特有属性

        /// <summary>
        /// Chooses how PowerState maps to the ON output. Its setter raises no event, even though
        /// changing it flips the value of ON.
        /// </summary>
        private DOType dotype;
        public DOType DoType
        {
            get { return dotype; }
            set { dotype = value; }
        }

        /// <summary>
        /// Backing field for the resource state. ReadFromStream sets it directly, so no event fires
        /// on load.
        /// </summary>
        private PowerState powerstate;
        public PowerState PowerState
        {
            get { return powerstate; }
            set
            {
                // The event fires only on a real change, and its payload is the derived ON output,
                // not the PowerState itself.
                if (this.powerstate != value)
                {
                    this.powerstate = value;
                    // With DoType Open, switching PowerState to PowerON notifies handlers with ON
                    // = false.
                    if (OnDigitalDataChanged != null)
                        OnDigitalDataChanged(new DataChangedEventArgs<bool>(this, this.ON));
                }
            }
        }

        /// <summary>
        /// 设置后，电机输出为ON/OFF
        /// 但是PowerState的ON/OFF不会发生变化
        /// 内部用于联动
        /// 主要分为两种情况：
        /// （1）PowerState = ON：可以用于配电（电机不相关）
        /// （2）PowerState = OFF：可以用于按钮（电机，不同步）
        /// </summary>
        public bool ON
        {
            // ON is true exactly when "state is PowerON" and "type is Close" agree. Examples:
            // PowerON+Close gives true, PowerON+Open gives false, a non-PowerON state with Close
            // gives false, and with Open gives true.
            get 
            {
                //资源是否开启
                if (this.PowerState == PowerState.PowerON)
                {
                    //判断属于哪种输出
                    return this.DoType == DOType.Close ? true : false;
                }
                else
                {
                    // Any PowerState other than PowerON lands here, not just one "off" value.
                    return this.DoType == DOType.Close ? false : true;
                }
            }
        }

        #endregion
        private string pictureoff;
        public string PictureOFF
        {
            get
            {
                return pictureoff;
            }
            set
            {
                pictureoff = value;
            }
        }
        private string pictureon;
        public string PictureON
        {
            get
            {
                return pictureon;
            }
            set
            {
                pictureon = value;
            }
        }

        private string blacklist;
        public string Blacklist
        {
            get
            {
                return blacklist;
            }
            set
            {
                blacklist = value;
            }
        }

        private string whitelist;
        public string Whitelist
        {
            get
            {
                return whitelist;
            }
            set
            {
                whitelist = value;
            }
        }
        /// <summary>
        /// PowerState is set through its property, but no handler can be attached yet, so no event
        /// escapes. With DoType Open and PowerON, a new device reports ON = false.
        /// </summary>
        public DeviceDO()
        {
            SDID = 0;
            devicetype = DeviceType.DO;
            DoType = DOType.Open;
            PowerState = PowerState.PowerON;
            PictureOFF = "";
            PictureON = "";
            UnitName = "";
            functiondescription = "DO子设备";
            controldescription = "";
            blacklist = "";
            whitelist = "";

            this.z = this.y = this.x = 0;
        }

        /// <summary>
        /// The layout is the same as DeviceDI's up to the function text. After that come the DO
        /// type and power state as ints, in place of the signal bool, and then the same trailing
        /// strings.
        /// </summary>
        public void ReadFromStream(System.IO.BinaryReader br)
        {
            int tempdevicetype = StreamReadWrite.ReadInt(br);
            devicetype = (DeviceType)(byte)tempdevicetype;
            parentid = StreamReadWrite.ReadShort(br);
            id = StreamReadWrite.ReadShort(br);
            tag = StreamReadWrite.ReadInt(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);
            unitname = StreamReadWrite.ReadString(br);
            functiondescription = StreamReadWrite.ReadString(br);
            int tempdotype = StreamReadWrite.ReadInt(br);
            // The value is narrowed to a byte just as on write, so only values 0~255 round-trip.
            dotype = (DOType)(byte)tempdotype;
            int temppowerstate = StreamReadWrite.ReadInt(br);
            // Assigned to the field, so a loaded power state does not trigger
            // OnDigitalDataChanged.
            powerstate = (PowerState)(byte)temppowerstate;
            pictureoff = StreamReadWrite.ReadString(br);
            pictureon = StreamReadWrite.ReadString(br);
            controldescription = StreamReadWrite.ReadString(br);

            blacklist = StreamReadWrite.ReadString(br);
            whitelist = StreamReadWrite.ReadString(br);
        }
        /// <summary>
        /// The order must stay in step with ReadFromStream, field for field.
        /// </summary>
        public void WriteToStream(System.IO.BinaryWriter bw)
        {
            StreamReadWrite.WriteInt(bw, (byte)this.devicetype);
            StreamReadWrite.WriteShort(bw, this.parentid);
            StreamReadWrite.WriteShort(bw, this.id);
            StreamReadWrite.WriteInt(bw,this.tag);
            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);
            StreamReadWrite.WriteString(bw, this.unitname);
            StreamReadWrite.WriteString(bw, this.functiondescription);
            // The DO type is written before the power state, and ReadFromStream reads them in that
            // same order.
            StreamReadWrite.WriteInt(bw, (byte)this.dotype);
            StreamReadWrite.WriteInt(bw, (byte)this.powerstate);
            StreamReadWrite.WriteString(bw, this.pictureoff);
            StreamReadWrite.WriteString(bw, this.pictureon);
            StreamReadWrite.WriteString(bw, this.controldescription);

            StreamReadWrite.WriteString(bw, this.blacklist);
            StreamReadWrite.WriteString(bw, this.whitelist);
        }

        public byte[] GetBytes()
        {
            return StreamReadWrite.GetBytes(this);
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            StreamReadWrite.ReadFromBuffer(this, buffer);
        }

        /// <summary>
        /// Raised only by the PowerState setter, with the derived ON value as payload.
        /// </summary>
        public event DigitalDataChanged OnDigitalDataChanged;

        public override string ToString()
        {
            // The bracketed slot shows DoType where DeviceDI shows ParentID, e.g.
            // "DO(3)-[Open]-DO子设备()".
            return string.Format("{0}({1})-[{2}]-{3}({4})", devicetype, SDID, DoType, functiondescription, controldescription);
        }
    }

    /// <summary>
    /// 顶层AI子设备
    /// 256个子设备单元（子设备ID值范围：0~255）
    /// 每个子设备包含4个AI模拟量
    /// 父ID : 0~63
    /// 子ID : 0~255
    /// </summary>
    public class DeviceAI :  IDeviceAI
    {
        #region 基础属性
        private DeviceType devicetype;
        public DeviceType DeviceType
        {
            get 
            {
                return devicetype; 
            }
            set 
            {
                devicetype = value; 
            }
        }

        private UInt16 parentid;
        /// <summary>
        /// Any UInt16 is accepted here as well.
        /// </summary>
        public UInt16 ParentID
        {
            get { return parentid; }
            set { parentid = value; }
        }

        private UInt16 id;
        public UInt16 SDID
        {
            get { return id; }
            set { id = value; }
        }
        private int tag;
        public int Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        public string unitname = "";
        public string UnitName
        {
            get 
            { 
                return unitname; 
            }
            set { 
                unitname = value; 
            }
        }
        private string functiondescription;
        public string FunctionDescription
        {
            get { return functiondescription; }
            set { functiondescription = value; }
        }
        private string controldescription;
        public string ControlDescription
        {
            get { return controldescription; }
            set { controldescription = value; }
        }
       
        #endregion

        #region 特有属性
       
        /// <summary>
        /// The live analog reading. Its setter notifies only when the new double differs from the
        /// stored one.
        /// </summary>
        private double aivalue;
        public double AiValue
        {
            get
            {
                return aivalue;      
            }
            set
            {
                if (this.aivalue != value)
                {
                    this.aivalue = value;
                    // Handlers receive this device and the new reading.
                    if (OnAnalogDataChanged != null)
                        OnAnalogDataChanged(new DataChangedEventArgs<double>(this, this.aivalue));
                }
            }
        }

        /// <summary>
        /// Changing the lower bound raises the same OnAnalogDataChanged event as the reading
        /// itself. The event args are built from the device and the new number alone.
        /// </summary>
        private double aimin;
        public double AiMin
        {
            get
            {
                return aimin;      
            }
            set
            {
                if (this.aimin != value)
                {
                    this.aimin = value;
                    if (OnAnalogDataChanged != null)
                        OnAnalogDataChanged(new DataChangedEventArgs<double>(this, this.aimin));
                }
            }
        }

        /// <summary>
        /// The upper bound also reports through OnAnalogDataChanged with its own new value. A
        /// handler that needs to know which of the three changed must read the properties back.
        /// </summary>
        private double aimax;
        public double AiMax
        {
            get
            {
                return aimax;      
            }
            set
            {
                if (this.aimax != value)
                {
                    this.aimax = value;
                    if (OnAnalogDataChanged != null)
                        OnAnalogDataChanged(new DataChangedEventArgs<double>(this, this.aimax));
                }
            }
        }

        private string picture;
        public string Picture
        {
            get
            {
                return picture;
            }
            set
            {
                picture = value;
            }
        }
        /// <summary>
        /// Stored in one byte (0~255), and serialized with WriteByte/ReadByte.
        /// </summary>
        private byte dotplace;
        public byte DotPlace
        {
            get
            {
                return dotplace;
            }
            set
            {
                if (value != dotplace)
                    dotplace = value;
            }
        }

        private string blacklist;
        public string Blacklist
        {
            get
            {
                return blacklist;
            }
            set
            {
                blacklist = value;
            }
        }

        private string whitelist;
        public string Whitelist
        {
            get
            {
                return whitelist;
            }
            set
            {
                whitelist = value;
            }
        }

        private double x;
        public double X
        {
            get { return x; }
            set { x = value; }
        }
        private double y;
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        private double z;
        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// AiValue is assigned through its property, but the field is already 0, so the inequality
        /// check stops any event. Besides, no handler exists yet.
        /// </summary>
        public DeviceAI()
        {
            devicetype = DeviceType.AI;
            functiondescription = "AI子设备";
            Picture = "";
            UnitName = "";
            this.dotplace = 0;
            SDID = 0;
            controldescription = "";
            blacklist = "";
            whitelist = "";
            this.z = this.y = this.x = 0;
            this.aimax = 0;
            this.aimax = 0;
            AiValue = 0;
        }

        /// <summary>
        /// The layout is the same as the other devices up to the function text. The three analog
        /// numbers follow as strings, then the picture, a one-byte DotPlace, control text and the
        /// lists.
        /// </summary>
        public void ReadFromStream(System.IO.BinaryReader br)
        {
            int tempdevicetype = StreamReadWrite.ReadInt(br);
            devicetype = (DeviceType)(byte)tempdevicetype;
            parentid = StreamReadWrite.ReadShort(br);
            id = StreamReadWrite.ReadShort(br);
            tag = StreamReadWrite.ReadInt(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);
            unitname = StreamReadWrite.ReadString(br);
            functiondescription = StreamReadWrite.ReadString(br);

            // The reading, minimum and maximum are read in that order as text, matching
            // WriteToStream.
            string strsa = StreamReadWrite.ReadString(br);
            // The invariant culture means "12.5" parses the same on machines whose culture uses a
            // comma separator. If the text fails to parse, TryParse leaves the field at 0 and the
            // failure is ignored.
            double.TryParse(strsa, NumberStyles.Float, CultureInfo.InvariantCulture, out aivalue);
            strsa = StreamReadWrite.ReadString(br);
            double.TryParse(strsa, NumberStyles.Float, CultureInfo.InvariantCulture, out aimin);
            strsa = StreamReadWrite.ReadString(br);
            double.TryParse(strsa, NumberStyles.Float, CultureInfo.InvariantCulture, out aimax);

            picture = StreamReadWrite.ReadString(br);
            // A single byte. A mismatch here misaligns every string read after it.
            dotplace = StreamReadWrite.ReadByte(br);
            controldescription = StreamReadWrite.ReadString(br);

            blacklist = StreamReadWrite.ReadString(br);
            whitelist = StreamReadWrite.ReadString(br);
        }
        public void WriteToStream(System.IO.BinaryWriter bw)
        {
            StreamReadWrite.WriteInt(bw, (byte)this.devicetype);
            StreamReadWrite.WriteShort(bw, this.parentid);
            StreamReadWrite.WriteShort(bw, this.id);
            StreamReadWrite.WriteInt(bw, this.tag);
            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);
            StreamReadWrite.WriteString(bw, this.unitname);
            StreamReadWrite.WriteString(bw, this.functiondescription);

            // Written as invariant-culture text, so 12.5 is stored as "12.5" regardless of the
            // machine's culture, and the parse on read agrees.
            StreamReadWrite.WriteString(bw, this.aivalue.ToString(CultureInfo.InvariantCulture));
            StreamReadWrite.WriteString(bw, this.aimin.ToString(CultureInfo.InvariantCulture));
            StreamReadWrite.WriteString(bw, this.aimax.ToString(CultureInfo.InvariantCulture));

            StreamReadWrite.WriteString(bw, picture);
            // One raw byte, read back by ReadByte in ReadFromStream.
            StreamReadWrite.WriteByte(bw, dotplace);
            StreamReadWrite.WriteString(bw, this.controldescription);

            // The lists stay last, as in the other two device types.
            StreamReadWrite.WriteString(bw, this.blacklist);
            StreamReadWrite.WriteString(bw, this.whitelist);
        }

        public byte[] GetBytes()
        {
            return StreamReadWrite.GetBytes(this);
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            StreamReadWrite.ReadFromBuffer(this, buffer);
        }
        #endregion

        /// <summary>
        /// Shared by the AiValue, AiMin and AiMax setters.
        /// </summary>
        public event AnalogDataChanged OnAnalogDataChanged;

        public override string ToString()
        {
            // The bracketed slot shows DotPlace, e.g. "AI(1)-[2]-AI子设备()".
            return string.Format("{0}({1})-[{2}]-{3}({4})", devicetype, SDID, DotPlace, functiondescription, controldescription);
        }
    }
}
