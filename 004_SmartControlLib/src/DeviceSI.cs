/*
 * Models one stream-input device entry whose value is a byte array tagged with a StreamType,
 * alongside identity, position, text and access-list fields much like DeviceAO's. SiValue stores a
 * private copy of each new array and raises OnStreamDataChanged only when MemoryCompare reports a
 * difference. ReadFromStream goes through that setter for the value, so loading can raise the
 * event, while it assigns every other field directly. MemoryCompare is public and static, and
 * DeviceSO reuses it for its own value.
 */
using System.IO;

namespace SmartControlLib
{
    public class DeviceSI : SmartControlLib.IDeviceSI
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
        /// Never null after construction: it starts as an empty array, and a null assignment throws
        /// before anything is stored.
        /// </summary>
        private byte[] sivalue;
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

        public byte[] SiValue
        {
            get
            {
                // Returns the stored array itself, so a caller that edits it changes the device
                // value without any event.
                return this.sivalue;
            }
            set
            {
                // Assigning null throws at value.Length, because MemoryCompare reports null as
                // different from the stored array.
                if (DeviceSI.MemoryCompare(this.sivalue, value) != 0)
                {
                    // A fresh copy is taken, so later edits to the caller's array neither alter
                    // the stored value nor escape change detection.
                    this.sivalue = new byte[value.Length];
                    System.Buffer.BlockCopy(value, 0, this.sivalue, 0, value.Length);
                    if (this.OnStreamDataChanged != null)
                    {
                        // The args carry the stored copy, which is the same array the getter
                        // returns.
                        this.OnStreamDataChanged(new DataChangedEventArgs<byte[]>(this, this.sivalue));
                    }
                }
            }
        }
        /// <summary>
        /// Returns 0 only for equal-length arrays with identical bytes. A null first array gives -1
        /// even when both are null, and a null second array gives 1. Otherwise a length mismatch
        /// gives the length difference: lengths 3 and 5 give -2. With equal lengths, the first
        /// differing byte decides: {1,7} against {1,4} gives 7-4 = 3.
        /// </summary>
        public static int MemoryCompare(byte[] b1, byte[] b2)
        {
            int result;
            if (b1 == null)
            {
                result = -1;
            }
            else
            {
                if (b2 == null)
                {
                    result = 1;
                }
                else
                {
                    int retval = 0;
                    if (b1.Length != b2.Length)
                    {
                        retval = b1.Length - b2.Length;
                    }
                    else
                    {
                        for (int i = 0; i < b1.Length; i++)
                        {
                            if (b1[i] != b2[i])
                            {
                                retval = b1[i] - b2[i];
                                break;
                            }
                        }
                    }
                    result = retval;
                }
            }
            return result;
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
        /// Raised only by the SiValue setter, including when ReadFromStream loads bytes that differ
        /// from the current value.
        /// </summary>
        public event StreamDataChanged OnStreamDataChanged;
        public DeviceSI()
        {
            this.SDID = 0;
            this.devicetype = SmartControlLib.DeviceType.SI;
            this.functiondescription = "SI子设备";
            this.controldescription = "";
            this.Picture = "";
            this.UnitName = "";
            // An empty array, not null, so later comparisons are by content: setting another empty
            // array counts as no change and fires nothing.
            this.sivalue = new byte[0];
            this.streamtype = SmartControlLib.StreamType.TEXT;
            this.blacklist = "";
            this.whitelist = "";
            this.x = (this.y = (this.z = 0.0));
        }

        public void ReadFromStream(BinaryReader br)
        {
            // Read order must match WriteToStream field for field. This layout differs from
            // DeviceAO's: stream type and value come ahead of the text fields, the picture comes
            // before the control description, and there is no DotPlace.
            int tp = StreamReadWrite.ReadInt(br);
            this.devicetype = (SmartControlLib.DeviceType)((byte)tp);
            this.parentid = StreamReadWrite.ReadShort(br);
            this.id = StreamReadWrite.ReadShort(br);
            this.tag = StreamReadWrite.ReadInt(br);
            this.X = StreamReadWrite.ReadDouble(br);
            this.Y = StreamReadWrite.ReadDouble(br);
            this.Z = StreamReadWrite.ReadDouble(br);
            // The stream type uses the same form as the device type: stored as an int and narrowed
            // to its low byte.
            this.streamtype = (SmartControlLib.StreamType)((byte)StreamReadWrite.ReadInt(br));
            // Unlike the other fields, this goes through the setter, so the loaded bytes are
            // copied and handlers are notified if they differ from the current value.
            this.SiValue = StreamReadWrite.ReadBytes(br);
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
            StreamReadWrite.WriteInt(bw, (byte)this.streamtype);
            // The value bytes are written before the strings, at the position ReadFromStream
            // expects them.
            StreamReadWrite.WriteBytes(bw, this.SiValue);
            StreamReadWrite.WriteString(bw, this.unitname);
            StreamReadWrite.WriteString(bw, this.functiondescription);
            StreamReadWrite.WriteString(bw, this.picture);
            StreamReadWrite.WriteString(bw, this.controldescription);
            StreamReadWrite.WriteString(bw, this.blacklist);
            StreamReadWrite.WriteString(bw, this.whitelist);
        }

        /// <summary>
        /// Delegates to StreamReadWrite with this object.
        /// </summary>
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
            // Example: SDID 4 with StreamType TEXT and texts "Port" and "Log" prints
            // "SI(4)-[TEXT]-Port(Log)". The stream type takes the bracket slot that DeviceAO uses
            // for DotPlace.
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
