/*
 * Device holds one device record (two ushort ids, X/Y/Z coordinates, name, position text, address
 * text, memo, tag, used flag) plus six lists of sub-devices grouped by kind: DI, DO, AI, AO, SI
 * and SO. WriteToStream and ReadFromStream move it through a BinaryWriter/BinaryReader with the
 * StreamReadWrite helpers. The scalar fields go first, then each list as a ushort count followed
 * by its items, in the fixed order DI, DO, AI, AO, SI, SO. Both methods must keep that exact
 * order. GetState turns one kind's list into a display string, and the NewDeviceXX methods create
 * sub-devices stamped with this device's id.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using System.Text;

using System.IO;

namespace SmartControlLib
{
    /// <summary>
    /// 接料설구딸窟걷왠齡긴뻣
    /// </summary>
    public class Device : IDevice, IWriteReadInterface
    {
        #region 자긴벨俚
        /// <summary>
        /// Backing fields for the scalar properties; ReadFromStream and WriteToStream touch all of
        /// them except _owner, which is never serialized.
        /// </summary>
        private ushort ssid;				//私璃
        private ushort deviceid;			//접구긍呵
        private double x;					//X麻깃貫
        private double y;					//Y麻깃貫
        private double z;					//Z麻깃貫
        private bool used;					//角뤠苟痂
        private int tag;					//조경瘻
        private string devicename;			//접구츰냔
        private string positiondescription;	//貫零췄甘
        private string ieeeormacaddress;	//IEEE뵙屢MAC뒈囹
        private string memo;				//깁鬧
        private ISubDeviceSystemBase _owner;//瘻膽苟尋꺄鍋

        /// <summary>
        /// Each list is created non-null in the constructor; GetState, Clear and both stream
        /// methods dereference them without checks, so assigning null through the public setters
        /// makes those calls throw.
        /// </summary>
        private List<IDeviceAI> aidevices;
        private List<IDeviceAO> aodevices;
        private List<IDeviceDI> didevices;
        private List<IDeviceDO> dodevices;
        private List<IDeviceSI> sidevices;
        private List<IDeviceSO> sodevices;
        #endregion 자긴벨俚

        #region 橄昑
        public ushort SSID
        {
            get { return ssid; }
            set { ssid = value; }
        }
        public ushort DID
        {
            get { return deviceid; }
            set { deviceid = value; }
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
        public bool Used
        {
            get { return used; }
            set { used = value; }
        }
        public int Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string DeviceName
        {
            get { return devicename; }
            set { devicename = value; }
        }
        public string PositionDescription
        {
            get { return positiondescription; }
            set { positiondescription = value; }
        }
        public string IEEEOrMacAddress
        {
            get { return ieeeormacaddress; }
            set { ieeeormacaddress = value; }
        }
        public string Memo
        {
            get { return memo; }
            set { memo = value; }
        }

        public ISubDeviceSystemBase owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        #endregion 橄昑

        #region 뭐芚뵨륩뺌변鑒
        /// <summary>
        /// Strings start as empty rather than null and coordinates as 0.0; SSID, Used and Tag keep
        /// their defaults of 0, false and 0.
        /// </summary>
        public Device(ISubDeviceSystemBase owner)
        {
            this.owner = owner;

            DID = 0;
            DeviceName = "";
            PositionDescription = "";
            IEEEOrMacAddress = "";
            Memo = "";
            X = Y = Z = 0.0;

            // All six lists must exist before any other member runs, since every method below
            // indexes or clears them directly.
            DODevices = new List<IDeviceDO>();
            DIDevices = new List<IDeviceDI>();
            AODevices = new List<IDeviceAO>();
            AIDevices = new List<IDeviceAI>();
            SODevices = new List<IDeviceSO>();
            SIDevices = new List<IDeviceSI>();
        }

        /// <summary>
        /// Empties the six lists held by this instance when it is collected; a list that was
        /// assigned through a setter and is also held elsewhere is emptied for the other holder
        /// too.
        /// </summary>
        ~Device()
        {
            Clear();
        }
        #endregion 뭐芚뵨륩뺌변鑒

        #region 깃랙

        /// <summary>
        /// 楷믐俚륜눔=>[DID] - [DeviceName]
        /// </summary>
        public override string ToString()
        {
            // For example DID 5 with DeviceName "Pump" gives "5 - Pump".
            return string.Format("{0} - {1}", DID, DeviceName);
        }

        /// <summary>
        /// 삿혤獗혤돨뗍齡
        /// </summary>
        /// <param name="DeviceType">DI/DO/AI/AO/SI/SO</param>
        /// <returns></returns>
        public string GetState(DeviceType DeviceType)
        {
            // Stays empty, and is returned as "", when the requested type matches none of the six
            // branches or the matching list has no items.
            string state = "";
            if (DeviceType == DeviceType.DI)
            {
                for (int i = 0; i < DIDevices.Count; i++)
                {
                    IDeviceDI TheDeviceDI = DIDevices[i];
                    // Each digital input appends "(SDID)UnitName" plus a check or cross mark from
                    // HasSignal and a space, so a non-empty result ends with a trailing space.
                    state += string.Format("({0}){1}{2} ", TheDeviceDI.SDID, TheDeviceDI.UnitName, TheDeviceDI.HasSignal ? "√" : "ㄨ");
                }
            }
            else if (DeviceType == DeviceType.DO)
            {
                for (int i = 0; i < DODevices.Count; i++)
                {
                    IDeviceDO TheDeviceDO = DODevices[i];
                    // Same layout as DI, but the mark comes from the ON state.
                    state += string.Format("({0}){1}{2} ", TheDeviceDO.SDID, TheDeviceDO.UnitName, TheDeviceDO.ON ? "√" : "ㄨ");
                }
            }
            else if (DeviceType == DeviceType.AI)
            {
                for (int i = 0; i < AIDevices.Count; i++)
                {
                    IDeviceAI TheAIDevice = AIDevices[i];
                    // The decimal count comes from each item's DotPlace; DotPlace 2 builds
                    // "({0}){1:f2}{2}", so SDID 3, value 12.5 and unit "V" give "(3)12.50V".
                    string strfmt = "({0}){1:f" + TheAIDevice.DotPlace.ToString() + "}{2}";
                    state += string.Format(strfmt, TheAIDevice.SDID, TheAIDevice.AiValue, TheAIDevice.UnitName);
                    // The separator is added only between items, so analog lists have no trailing
                    // separator, unlike the DI/DO/SI/SO output.
                    if (i < AIDevices.Count - 1) state += "， ";
                }
            }
            else if (DeviceType == DeviceType.AO)
            {
                for (int i = 0; i < AODevices.Count; i++)
                {
                    IDeviceAO TheAODevice = AODevices[i];
                    string strfmt = "({0}){1:f" + TheAODevice.DotPlace.ToString() + "}{2}";
                    state += string.Format(strfmt, TheAODevice.SDID, TheAODevice.AoValue, TheAODevice.UnitName);
                    if (i < AODevices.Count - 1) state += "， ";
                }
            }
            else if (DeviceType == DeviceType.SI)
            {
                for (int i = 0; i < SIDevices.Count; i++)
                {
                    IDeviceSI TheDevice = SIDevices[i];
                    // Raw bytes are shown as UTF-8 text only for TEXT streams with a non-null
                    // value; any other stream type, or a null value, prints the StreamType name
                    // instead.
                    if (TheDevice.StreamType == StreamType.TEXT && TheDevice.SiValue != null)
                        state += string.Format("({0}){1} ", TheDevice.SDID, System.Text.Encoding.UTF8.GetString(TheDevice.SiValue));
                    else state += string.Format("({0}){1} ", TheDevice.SDID, TheDevice.StreamType);
                }
            }
            else if (DeviceType == DeviceType.SO)
            {
                for (int i = 0; i < SODevices.Count; i++)
                {
                    IDeviceSO TheDevice = SODevices[i];
                    // Output side of the SI case, using SoValue.
                    if (TheDevice.StreamType == StreamType.TEXT && TheDevice.SoValue != null)
                        state += string.Format("({0}){1} ", TheDevice.SDID, System.Text.Encoding.UTF8.GetString(TheDevice.SoValue));
                    else state += string.Format("({0}){1} ", TheDevice.SDID, TheDevice.StreamType);
                }
            }
            return state;
        }

        /// <summary>
        /// 헌뇜杰唐鑒앴
        /// </summary>
        public void Clear()
        {
            DODevices.Clear();
            DIDevices.Clear();
            AODevices.Clear();
            AIDevices.Clear();
            SODevices.Clear();
            SIDevices.Clear();
        }

        public void ReadFromStream(BinaryReader br)
        {
            // Field order here must match WriteToStream one for one; reading a value in a
            // different position shifts every later read.
            SSID = StreamReadWrite.ReadShort(br);
            DID = StreamReadWrite.ReadShort(br);
            Used = StreamReadWrite.ReadBoolean(br);
            DeviceName = StreamReadWrite.ReadString(br);
            PositionDescription = StreamReadWrite.ReadString(br);
            IEEEOrMacAddress = StreamReadWrite.ReadString(br);
            X = StreamReadWrite.ReadDouble(br);
            Y = StreamReadWrite.ReadDouble(br);
            Z = StreamReadWrite.ReadDouble(br);
            Tag = StreamReadWrite.ReadInt(br);
            Memo = StreamReadWrite.ReadString(br);

            // Counts are ushort, so each list holds at most 65535 items on the wire; every list is
            // cleared before loading, so it contains exactly the streamed items afterwards.
            ushort _NewCount = StreamReadWrite.ReadShort(br);
            DIDevices.Clear();
            for (int i = 0; i < _NewCount; i++)
            {
                // Items are built as the concrete types and each one reads its own fields from the
                // same reader, so each item's layout is set by its own ReadFromStream.
                DeviceDI _Device = new DeviceDI();
                _Device.ReadFromStream(br);
                DIDevices.Add(_Device);
            }
            _NewCount = StreamReadWrite.ReadShort(br);
            DODevices.Clear();
            for (int i = 0; i < _NewCount; i++)
            {
                DeviceDO _Device = new DeviceDO();
                _Device.ReadFromStream(br);
                DODevices.Add(_Device);
            }
            _NewCount = StreamReadWrite.ReadShort(br);
            AIDevices.Clear();
            for (int i = 0; i < _NewCount; i++)
            {
                DeviceAI _Device = new DeviceAI();
                _Device.ReadFromStream(br);
                AIDevices.Add(_Device);
            }
            _NewCount = StreamReadWrite.ReadShort(br);
            AODevices.Clear();
            for (int i = 0; i < _NewCount; i++)
            {
                DeviceAO _Device = new DeviceAO();
                _Device.ReadFromStream(br);
                AODevices.Add(_Device);
            }
            _NewCount = StreamReadWrite.ReadShort(br);
            SIDevices.Clear();
            for (int i = 0; i < _NewCount; i++)
            {
                DeviceSI _Device = new DeviceSI();
                _Device.ReadFromStream(br);
                SIDevices.Add(_Device);
            }
            _NewCount = StreamReadWrite.ReadShort(br);
            SODevices.Clear();
            for (int i = 0; i < _NewCount; i++)
            {
                DeviceSO _Device = new DeviceSO();
                _Device.ReadFromStream(br);
                SODevices.Add(_Device);
            }
        }

        public void WriteToStream(BinaryWriter bw)
        {
            // Mirrors ReadFromStream: SSID, DID, Used, three strings, X/Y/Z, Tag, Memo, then the
            // six counted lists.
            StreamReadWrite.WriteShort(bw, SSID);
            StreamReadWrite.WriteShort(bw, DID);
            StreamReadWrite.WriteBoolean(bw, Used);
            StreamReadWrite.WriteString(bw, DeviceName);
            StreamReadWrite.WriteString(bw, PositionDescription);
            StreamReadWrite.WriteString(bw, IEEEOrMacAddress);
            StreamReadWrite.WriteDouble(bw, X);
            StreamReadWrite.WriteDouble(bw, Y);
            StreamReadWrite.WriteDouble(bw, Z);
            StreamReadWrite.WriteInt(bw, Tag);
            StreamReadWrite.WriteString(bw, Memo);

            // The cast truncates: a list of 65536 items writes a count of 0 while the loop still
            // writes every item, so a reader following this layout would take those items for the
            // next fields.
            StreamReadWrite.WriteShort(bw, (ushort)DIDevices.Count);
            for (int i = 0; i < DIDevices.Count; i++)
            {
                IDeviceDI _Device = DIDevices[i];
                _Device.WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)DODevices.Count);
            for (int i = 0; i < DODevices.Count; i++)
            {
                IDeviceDO _Device = DODevices[i];
                _Device.WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)AIDevices.Count);
            for (int i = 0; i < AIDevices.Count; i++)
            {
                IDeviceAI _Device = AIDevices[i];
                _Device.WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)AODevices.Count);
            for (int i = 0; i < AODevices.Count; i++)
            {
                IDeviceAO _Device = AODevices[i];
                _Device.WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)SIDevices.Count);
            for (int i = 0; i < SIDevices.Count; i++)
            {
                IDeviceSI _Device = SIDevices[i];
                _Device.WriteToStream(bw);
            }
            StreamReadWrite.WriteShort(bw, (ushort)SODevices.Count);
            for (int i = 0; i < SODevices.Count; i++)
            {
                IDeviceSO _Device = SODevices[i];
                _Device.WriteToStream(bw);
            }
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
        /// NewSubDevice - 官데IDeviceDI뚤蹶뵀갛홍밟잿눔鯤소，뎠놓row.DeviceID=row.DeviceID
        /// </summary>
        public IDeviceDI NewDeviceDI()
        {
            // ParentID is copied from deviceid at creation time; changing DID later does not
            // update sub-devices already made, and the new object is not added to DIDevices, so
            // the caller adds it.
            DeviceDI Dev = new DeviceDI();
            Dev.ParentID = deviceid;
            return Dev;
        }
        public IDeviceDO NewDeviceDO()
        {
            // Same pattern for a digital output; the caller must add it to DODevices.
            DeviceDO Dev = new DeviceDO();
            Dev.ParentID = deviceid;
            return Dev;
        }
        public IDeviceAI NewDeviceAI()
        {
            // Same pattern for an analog input, to be added to AIDevices by the caller.
            DeviceAI Dev = new DeviceAI();
            Dev.ParentID = deviceid;
            return Dev;
        }
        public IDeviceAO NewDeviceAO()
        {
            // Same pattern for an analog output, to be added to AODevices by the caller.
            DeviceAO Dev = new DeviceAO();
            Dev.ParentID = deviceid;
            return Dev;
        }
        public IDeviceSI NewDeviceSI()
        {
            // Same pattern for a stream input, to be added to SIDevices by the caller.
            DeviceSI Dev = new DeviceSI();
            Dev.ParentID = deviceid;
            return Dev;
        }
        public IDeviceSO NewDeviceSO()
        {
            // Same pattern for a stream output, to be added to SODevices by the caller.
            DeviceSO Dev = new DeviceSO();
            Dev.ParentID = deviceid;
            return Dev;
        }
        #endregion 깃랙

        /// <summary>
        /// The lists are exposed directly, so callers add and remove items in place; the setters
        /// replace the whole list instance that Clear, GetState and the stream methods then use.
        /// </summary>
        public List<IDeviceAI> AIDevices { get { return aidevices; } set { aidevices = value; } }
        public List<IDeviceAO> AODevices { get { return aodevices; } set { aodevices = value; } }
        public List<IDeviceDI> DIDevices { get { return didevices; } set { didevices = value; } }
        public List<IDeviceDO> DODevices { get { return dodevices; } set { dodevices = value; } }
        public List<IDeviceSI> SIDevices { get { return sidevices; } set { sidevices = value; } }
        public List<IDeviceSO> SODevices { get { return sodevices; } set { sodevices = value; } }
    }
}
