/*
 * Models one stream-output device entry. It has the same fields, change detection and stream
 * layout as DeviceSI, but holds its bytes in SoValue and defaults to the SO device type. The
 * SoValue setter reuses DeviceSI.MemoryCompare, keeps a private copy and raises
 * OnStreamDataChanged only on a difference. ReadFromStream assigns every field directly except the
 * value, which passes through that setter and can therefore raise the event while loading.
 */
using System.IO;

namespace SmartControlLib
{
    public class DeviceSO : SmartControlLib.IDeviceSO
    {
        private SmartControlLib.DeviceType devicetype;
        private ushort parentid;
        private ushort id;
        private int tag;
        private SmartControlLib.StreamType streamtype;
        public string unitname;
        private string functiondescription;
        private string controldescription;
        private string picture;
        /// <summary>
        /// Starts as an empty array and, since a null assignment throws before storing, is never
        /// null.
        /// </summary>
        private byte[] sovalue;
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

        public SmartControlLib.StreamType StreamType
        {
            get
            {
                return this.streamtype;
            }
            set
            {
                this.streamtype = value;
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

        public byte[] SoValue
        {
            get
            {
                // Returns the stored array, not a copy, so edits made through it change the value
                // without raising any event.
                return this.sovalue;
            }
            set
            {
                // The comparison is shared with DeviceSI. Equal-length arrays with identical bytes
                // count as no change, so reassigning the same contents fires nothing.
                if (DeviceSI.MemoryCompare(this.sovalue, value) != 0)
                {
                    // A null value throws here. Otherwise the contents are copied, so the caller
                    // keeps no handle on the stored array.
                    this.sovalue = new byte[value.Length];
                    System.Buffer.BlockCopy(value, 0, this.sovalue, 0, value.Length);
                    if (this.OnStreamDataChanged != null)
                    {
                        // Handlers receive the stored copy, the same array the getter returns.
                        this.OnStreamDataChanged(new DataChangedEventArgs<byte[]>(this, this.sovalue));
                    }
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
        /// Raised only from the SoValue setter, both for direct assignments and during
        /// ReadFromStream.
        /// </summary>
        public event StreamDataChanged OnStreamDataChanged;
        public DeviceSO()
        {
            this.SDID = 0;
            this.devicetype = SmartControlLib.DeviceType.SO;
            this.functiondescription = "SO子设备";
            // Empty rather than null, so MemoryCompare compares contents from the first assignment
            // on.
            this.sovalue = new byte[0];
            this.streamtype = SmartControlLib.StreamType.TEXT;
            this.controldescription = "";
            this.Picture = "";
            this.UnitName = "";
            this.x = (this.y = (this.z = 0.0));
            this.blacklist = "";
            this.whitelist = "";
        }

        public void ReadFromStream(BinaryReader br)
        {
            // Same field order as DeviceSI, with the device type kept as the low byte of an int.
            // Keep this in step with WriteToStream.
            int tp = StreamReadWrite.ReadInt(br);
            this.devicetype = (SmartControlLib.DeviceType)((byte)tp);
            this.parentid = StreamReadWrite.ReadShort(br);
            this.id = StreamReadWrite.ReadShort(br);
            this.tag = StreamReadWrite.ReadInt(br);
            this.X = StreamReadWrite.ReadDouble(br);
            this.Y = StreamReadWrite.ReadDouble(br);
            this.Z = StreamReadWrite.ReadDouble(br);
            this.streamtype = (SmartControlLib.StreamType)((byte)StreamReadWrite.ReadInt(br));
            // Goes through the setter, so the bytes are copied and any difference from the current
            // value raises OnStreamDataChanged during loading.
            this.SoValue = StreamReadWrite.ReadBytes(br);
            this.unitname = StreamReadWrite.ReadString(br);
            this.functiondescription = StreamReadWrite.ReadString(br);
            this.picture = StreamReadWrite.ReadString(br);
            this.controldescription = StreamReadWrite.ReadString(br);
            this.blacklist = StreamReadWrite.ReadString(br);
            this.whitelist = StreamReadWrite.ReadString(br);
        }

        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteInt(bw, (byte)this.devicetype);
            StreamReadWrite.WriteShort(bw, this.parentid);
            StreamReadWrite.WriteShort(bw, this.id);
            StreamReadWrite.WriteInt(bw, this.tag);
            StreamReadWrite.WriteDouble(bw, this.X);
            StreamReadWrite.WriteDouble(bw, this.Y);
            StreamReadWrite.WriteDouble(bw, this.Z);
            // The stream type is narrowed to a byte and then written as an int, as ReadFromStream
            // expects.
            StreamReadWrite.WriteInt(bw, (byte)this.streamtype);
            StreamReadWrite.WriteBytes(bw, this.SoValue);
            StreamReadWrite.WriteString(bw, this.unitname);
            StreamReadWrite.WriteString(bw, this.functiondescription);
            StreamReadWrite.WriteString(bw, this.picture);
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

        public override string ToString()
        {
            // Example: SDID 2, StreamType TEXT, and texts "Out" and "Main" print
            // "SO(2)-[TEXT]-Out(Main)".
            return string.Format("{0}({1})-[{2}]-{3}({4})", new object[]
            {
                this.devicetype,
                this.SDID,
                this.StreamType,
                this.functiondescription,
                this.controldescription
            });
        }

    }
}
