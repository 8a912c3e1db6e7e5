/*
 * Models one analog-output device entry: its identity, position, descriptive text, analog value
 * with limits, and access lists. Setting AoValue, AoMin or AoMax to a different number raises
 * OnAnalogDataChanged. ReadFromStream fills the same fields directly and raises nothing.
 * WriteToStream and ReadFromStream share one fixed field order, so the two must change together.
 * GetBytes and ReadFromBuffer pass the whole object to StreamReadWrite for the buffer form.
 */
using System.Globalization;
using System.IO;

namespace SmartControlLib
{
    public class DeviceAO : IDeviceAO
    {
        private SmartControlLib.DeviceType devicetype;
        private ushort parentid;
        private ushort id;
        private int tag;
        public string unitname;
        private string functiondescription;
        private string controldescription;
        /// <summary>
        /// Current analog value, held as a double in memory but stored in the stream as
        /// invariant-culture text, as are the two limits below.
        /// </summary>
        private double aovalue;
        private double aomin;
        private double aomax;
        private string picture;
        /// <summary>
        /// Number shown in brackets by ToString and written as a single byte in the stream.
        /// </summary>
        private byte dotplace;
        private string blacklist;
        private string whitelist;
        private double x;
        private double y;
        private double z;
        public SmartControlLib.DeviceType DeviceType
        {
            get
            {
                return this.devicetype;
            }
            set
            {
                this.devicetype = value;
            }
        }

        public ushort ParentID
        {
            get
            {
                return this.parentid;
            }
            set
            {
                this.parentid = value;
            }
        }

        public ushort SDID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public int Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public string UnitName
        {
            get
            {
                return this.unitname;
            }
            set
            {
                this.unitname = value;
            }
        }

        public string FunctionDescription
        {
            get
            {
                return this.functiondescription;
            }
            set
            {
                this.functiondescription = value;
            }
        }

        public string ControlDescription
        {
            get
            {
                return this.controldescription;
            }
            set
            {
                this.controldescription = value;
            }
        }

        public double AoValue
        {
            get
            {
                return this.aovalue;
            }
            set
            {
                // Only a real change fires the event. Because NaN never equals itself, assigning
                // NaN fires every time.
                if (this.aovalue != value)
                {
                    this.aovalue = value;
                    if (this.OnAnalogDataChanged != null)
                    {
                        // Handlers receive only the new number, and AoMin and AoMax raise the same
                        // event with the same payload shape. A handler therefore cannot tell from
                        // the args alone which of the three properties changed.
                        this.OnAnalogDataChanged(new DataChangedEventArgs<double>(this, this.aovalue));
                    }
                }
            }
        }

        public double AoMin
        {
            get
            {
                return this.aomin;
            }
            set
            {
                if (this.aomin != value)
                {
                    this.aomin = value;
                    if (this.OnAnalogDataChanged != null)
                    {
                        this.OnAnalogDataChanged(new DataChangedEventArgs<double>(this, this.aomin));
                    }
                }
            }
        }

        public double AoMax
        {
            get
            {
                return this.aomax;
            }
            set
            {
                if (this.aomax != value)
                {
                    this.aomax = value;
                    if (this.OnAnalogDataChanged != null)
                    {
                        this.OnAnalogDataChanged(new DataChangedEventArgs<double>(this, this.aomax));
                    }
                }
            }
        }

        public string Picture
        {
            get
            {
                return this.picture;
            }
            set
            {
                this.picture = value;
            }
        }

        public byte DotPlace
        {
            get
            {
                return this.dotplace;
            }
            set
            {
                // Unlike the analog setters, a change here raises no event.
                if (value != this.dotplace)
                {
                    this.dotplace = value;
                }
            }
        }

        public string Blacklist
        {
            get
            {
                return this.blacklist;
            }
            set
            {
                this.blacklist = value;
            }
        }

        public string Whitelist
        {
            get
            {
                return this.whitelist;
            }
            set
            {
                this.whitelist = value;
            }
        }

        public double X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        public double Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        public double Z
        {
            get
            {
                return this.z;
            }
            set
            {
                this.z = value;
            }
        }
        /// <summary>
        /// Raised by the AoValue, AoMin and AoMax setters only, never by ReadFromStream or by the
        /// constructor.
        /// </summary>
        public event AnalogDataChanged OnAnalogDataChanged;
        /// <summary>
        /// No handler can be attached yet here, and AoValue = 0.0
        /// matches the default and fires nothing.
        /// </summary>
        public DeviceAO()
        {
            this.SDID = 0;
            this.devicetype = SmartControlLib.DeviceType.AO;
            this.Picture = "";
            this.UnitName = "";
            this.DotPlace = 0;
            // Text fields are set to non-null defaults, so WriteToStream has a string for each one
            // even if no setter is ever called.
            this.functiondescription = "AO子设备";
            this.controldescription = "";
            this.blacklist = "";
            this.whitelist = "";
            this.x = (this.y = (this.z = 0.0));
            this.aomin = 0.0;
            this.aomax = 0.0;
            this.AoValue = 0.0;
        }

        public void ReadFromStream(BinaryReader br)
        {
            // The type is stored as an int but only its low byte is kept. WriteToStream writes the
            // byte widened back to an int, so a round trip keeps any type value that fits in a
            // byte.
            int tp = StreamReadWrite.ReadInt(br);
            this.devicetype = (SmartControlLib.DeviceType)((byte)tp);
            // Fields are read in exactly the order WriteToStream writes them. A change to either
            // method must be mirrored in the other, or every later field will be misread.
            this.parentid = StreamReadWrite.ReadShort(br);
            this.id = StreamReadWrite.ReadShort(br);
            this.tag = StreamReadWrite.ReadInt(br);
            this.X = StreamReadWrite.ReadDouble(br);
            this.Y = StreamReadWrite.ReadDouble(br);
            this.Z = StreamReadWrite.ReadDouble(br);
            this.unitname = StreamReadWrite.ReadString(br);
            this.functiondescription = StreamReadWrite.ReadString(br);
            string tvalue = StreamReadWrite.ReadString(br);
            double tp_value;
            // TryParse leaves 0 on failure and its result is not checked, so empty or malformed
            // text loads as 0.0. For example, "12.5" gives 12.5, but "12,5" is rejected because
            // NumberStyles.Float allows no group separators, so it loads as 0.0.
            double.TryParse(tvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tp_value);
            // Assigned to the field rather than through AoValue, so loading raises no
            // OnAnalogDataChanged even when the value differs.
            this.aovalue = tp_value;
            tvalue = StreamReadWrite.ReadString(br);
            double.TryParse(tvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tp_value);
            this.aomin = tp_value;
            tvalue = StreamReadWrite.ReadString(br);
            double.TryParse(tvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tp_value);
            this.aomax = tp_value;
            this.picture = StreamReadWrite.ReadString(br);
            this.dotplace = StreamReadWrite.ReadByte(br);
            this.controldescription = StreamReadWrite.ReadString(br);
            this.blacklist = StreamReadWrite.ReadString(br);
            this.whitelist = StreamReadWrite.ReadString(br);
        }

        public void WriteToStream(BinaryWriter bw)
        {
            // The enum is narrowed to a byte before being written as an int, matching the byte
            // cast on read.
            StreamReadWrite.WriteInt(bw, (byte)this.devicetype);
            StreamReadWrite.WriteShort(bw, this.parentid);
            StreamReadWrite.WriteShort(bw, this.id);
            StreamReadWrite.WriteInt(bw, this.tag);
            StreamReadWrite.WriteDouble(bw, this.X);
            StreamReadWrite.WriteDouble(bw, this.Y);
            StreamReadWrite.WriteDouble(bw, this.Z);
            StreamReadWrite.WriteString(bw, this.unitname);
            StreamReadWrite.WriteString(bw, this.functiondescription);
            // Written and parsed in the invariant culture, so the decimal mark is always a point
            // whatever the machine's culture.
            StreamReadWrite.WriteString(bw, this.aovalue.ToString(CultureInfo.InvariantCulture));
            StreamReadWrite.WriteString(bw, this.aomin.ToString(CultureInfo.InvariantCulture));
            StreamReadWrite.WriteString(bw, this.aomax.ToString(CultureInfo.InvariantCulture));
            StreamReadWrite.WriteString(bw, this.picture);
            StreamReadWrite.WriteByte(bw, this.dotplace);
            StreamReadWrite.WriteString(bw, this.controldescription);
            StreamReadWrite.WriteString(bw, this.blacklist);
            StreamReadWrite.WriteString(bw, this.whitelist);
        }

        public byte[] GetBytes()
        {
            // Delegates to StreamReadWrite with this object. ReadFromBuffer below does the same
            // for loading.
            return StreamReadWrite.GetBytes(this);
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            StreamReadWrite.ReadFromBuffer(this, buffer);
        }

        public override string ToString()
        {
            // Example: an AO with SDID 3, DotPlace 2, function text "Pump" and control text "Run"
            // prints "AO(3)-[2]-Pump(Run)". The type prints by its enum name.
            return string.Format("{0}({1})-[{2}]-{3}({4})", new object[]
            {
                this.devicetype,
                this.SDID,
                this.DotPlace,
                this.functiondescription,
                this.controldescription
            });
        }
    }
}
