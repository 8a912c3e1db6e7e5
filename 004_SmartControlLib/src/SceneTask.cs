/*
 * Loads and saves the ordered list of TaskItem device actions for one scene task file, using a
 * flag-and-count layout in which each item reads and writes its own fields. Timed and StartTime
 * are passed in by the caller and are not stored in the file. TaskItem also has static helpers.
 * FindDevice resolves an item's application and device ids through IotDMPs. TaskItemToString
 * describes the matching sub-device as a comma-separated line, and StringToTaskItem takes the
 * sub-device id and device type back out of such a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SmartControlLib
{
    public class SceneTask
    {
        public string FileName;
        /// <summary>
        /// Checked against the first int of the file; only items from a file with the same flag are
        /// loaded.
        /// </summary>
        int Flag { get; set; }
        public bool Timed { get; set; }
        public int StartTime { get; set; }
        public List<TaskItem> Items { get; set; }

        public SceneTask(int _Flag, string _FileName, bool Timed = false,int StartTime = 0)
        {
            Flag = _Flag;
            FileName = _FileName;
            this.StartTime = StartTime;
            this.Timed = Timed;
            Items = new List<TaskItem>();
            // The file is read during construction, so FileName must already be set.
            LoadFromFile();
        }
        ~SceneTask()
        {
            Items.Clear();
        }

        public bool SaveToFile()
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(FileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8);

                // This write order must match the reads in LoadFromFile and in
                // TaskItem.ReadFromStream.
                StreamReadWrite.WriteInt(bw, Flag);
                StreamReadWrite.WriteInt(bw, Items.Count);
                for (int i = 0; i < Items.Count; i++)
                    Items[i].WriteToStream(bw);

                bw.Close(); bw.Dispose();
                fs.Close(); fs.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fs != null) fs.Dispose();
            }
        }

        /// <summary>
        /// Reading stops at end of file or through the empty catch, keeping the items read so far.
        /// </summary>
        public void LoadFromFile()
        {
            Items.Clear();
            if (!File.Exists(FileName)) return;
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs, Encoding.UTF8);

            int flag = StreamReadWrite.ReadInt(br);
            if (flag != Flag)
            {
                br.Close(); br.Dispose();
                fs.Close(); fs.Dispose();
                return;
            }
            this.Flag = flag;
            int count = StreamReadWrite.ReadInt(br);
            Items.Clear();
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // Guards against a count larger than the items actually present in the file.
                    if (fs.Position >= fs.Length) break;
                    TaskItem item = new TaskItem();
                    item.ReadFromStream(br);
                    Items.Add(item);
                }
            }
            catch
            {
            }
            br.Close(); br.Dispose();
            fs.Close(); fs.Dispose();
        }
    }

    /// <summary>
    /// One device action: the ids select the target sub-device, Action is the command text sent to
    /// it, and DelayTime controls when the next item runs.
    /// </summary>
    public class TaskItem : IWriteReadInterface
    {
        public UInt16 AppId { get; set; }
        public UInt16 DSID { get; set; }
        public UInt16 SSID { get; set; }
        public UInt16 DevieID { get; set; }
        public UInt16 SubDevieID { get; set; }
        public DeviceType DeviceType { get; set; }
        /// <summary>
        /// In untimed runs, the number of one-second waits after this item; ExecuteTimedTask
        /// rewrites it into an absolute second of the day.
        /// </summary>
        public int DelayTime { get; set; }
        public string Action { get; set; }

        public TaskItem()
        {
            // The default of one second separates the item from the next one unless it is changed.
            DelayTime = 1;
            DeviceType = SmartControlLib.DeviceType.DO;
            Action = "";
        }

        /// <summary>
        /// Copies every property of sitem onto the existing ditem object.
        /// </summary>
        static public void Copy(ref TaskItem sitem, ref TaskItem ditem)
        {
            ditem.AppId = sitem.AppId;
            ditem.DSID = sitem.DSID;
            ditem.SSID = sitem.SSID;
            ditem.DevieID = sitem.DevieID;
            ditem.DeviceType = sitem.DeviceType;
            ditem.SubDevieID = sitem.SubDevieID;
            ditem.DelayTime = sitem.DelayTime;
            ditem.Action = sitem.Action;
        }

        static public IDevice FindDevice(IotDMPs dmps, TaskItem item)
        {
            // Returns null when no monitor system matches AppId; GetDevice can also give null when
            // the device ids don't match.
            IMonitorSystemBase im = IotDMPs.GetMonitorSystem(dmps, item.AppId);
            if (im == null)
                return null;
            return IotDMPs.GetDevice(im, item.DSID, item.SSID, item.DevieID);
        }

        static public string TaskItemToString(TaskItem item, IotDMPs dmps)
        {
            IDevice d = FindDevice(dmps, item);
            if (d == null)
                return "";
            else if (item.DeviceType == DeviceType.DI)
            {
                // Sub-devices are looked up by the decimal text of SubDevieID, such as "5".
                IDeviceDI sd = IotDMPs.GetDISubDevice(d, item.SubDevieID.ToString());
                if (sd == null) return "";
                // Every branch builds "SDID,DeviceType,third,FunctionDescription", where the third
                // field is UnitName for DI, AI and AO, DoType for DO, and StreamType for SI and
                // SO; StringToTaskItem reads fields 0 and 1 of this shape.
                return sd.SDID.ToString() + "," + sd.DeviceType + "," + sd.UnitName + "," + sd.FunctionDescription;
            }
            else if (item.DeviceType == DeviceType.DO)
            {
                IDeviceDO sd = IotDMPs.GetDOSubDevice(d, item.SubDevieID.ToString());
                if (sd == null) return "";
                return sd.SDID.ToString() + "," + sd.DeviceType + "," + sd.DoType + "," + sd.FunctionDescription;
            }
            else if (item.DeviceType == DeviceType.AI)
            {
                IDeviceAI sd = IotDMPs.GetAISubDevice(d, item.SubDevieID.ToString());
                if (sd == null) return "";
                return sd.SDID.ToString() + "," + sd.DeviceType + "," + sd.UnitName + "," + sd.FunctionDescription;
            }
            else if (item.DeviceType == DeviceType.AO)
            {
                IDeviceAO sd = IotDMPs.GetAOSubDevice(d, item.SubDevieID.ToString());
                if (sd == null) return "";
                return sd.SDID.ToString() + "," + sd.DeviceType + "," + sd.UnitName + "," + sd.FunctionDescription;
            }
            else if (item.DeviceType == DeviceType.SI)
            {
                IDeviceSI sd = IotDMPs.GetSISubDevice(d, item.SubDevieID.ToString());
                if (sd == null) return "";
                return sd.SDID.ToString() + "," + sd.DeviceType + "," + sd.StreamType + "," + sd.FunctionDescription;
            }
            else if (item.DeviceType == DeviceType.SO)
            {
                IDeviceSO sd = IotDMPs.GetSOSubDevice(d, item.SubDevieID.ToString());
                if (sd == null) return "";
                return sd.SDID.ToString() + "," + sd.DeviceType + "," + sd.StreamType + "," + sd.FunctionDescription;
            }
            else return "";
        }

        static public void StringToTaskItem(ref TaskItem item, string sub)
        {
            // Only the first two fields are used; for example "3,DO,x,Lamp" gives SubDevieID 3 and
            // DeviceType DO.
            string[] fields = sub.Split(',');

            try
            {
                // The type is set before the id is parsed, so an unparsable id leaves the new type
                // with the old id; any failure, including a missing field, is swallowed.
                DeviceType d = (DeviceType)Enum.Parse(typeof(DeviceType), fields[1]);
                item.DeviceType = d;
                // The cast to UInt16 is unchecked, so 65537 becomes 1.
                item.SubDevieID = (UInt16)int.Parse(fields[0]);
            }
            catch
            {
            }
        }
        public void WriteToStream(BinaryWriter bw)
        {
            StreamReadWrite.WriteShort(bw, AppId);
            StreamReadWrite.WriteShort(bw, DSID);
            StreamReadWrite.WriteShort(bw, SSID);
            StreamReadWrite.WriteShort(bw, DevieID);
            StreamReadWrite.WriteShort(bw, SubDevieID);
            // The enum is written as its low byte widened to a 4-byte int, and ReadFromStream
            // casts back through byte, so only values up to 255 read back unchanged.
            StreamReadWrite.WriteInt(bw, (byte)DeviceType);
            StreamReadWrite.WriteInt(bw, DelayTime);
            StreamReadWrite.WriteString(bw, Action);
        }

        public byte[] GetBytes()
        {
            // Both buffer methods pass this item to StreamReadWrite, which works through the
            // IWriteReadInterface members.
            return StreamReadWrite.GetBytes(this);
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            StreamReadWrite.ReadFromBuffer(this, buffer);
        }

        public void ReadFromStream(BinaryReader br)
        {
            // The fields must be read in exactly the order WriteToStream writes them.
            AppId = StreamReadWrite.ReadShort(br);
            DSID = StreamReadWrite.ReadShort(br);
            SSID = StreamReadWrite.ReadShort(br);
            DevieID = StreamReadWrite.ReadShort(br);
            SubDevieID = StreamReadWrite.ReadShort(br);
            DeviceType = (DeviceType)(byte)StreamReadWrite.ReadInt(br);
            DelayTime = StreamReadWrite.ReadInt(br);
            Action = StreamReadWrite.ReadString(br);
        }


        public override string ToString()
        {
            // Prints the five ids in brackets followed by the action, for example "(1,2,3,4,5)1".
            return string.Format("({0},{1},{2},{3},{4}){5}", AppId, DSID, SSID, DevieID, SubDevieID, Action);
        }
    }
}
