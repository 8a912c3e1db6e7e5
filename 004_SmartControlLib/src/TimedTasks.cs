/*
 * Stores a list of start/end time ranges for each named task, in the same flag-and-count binary
 * layout as the other list files: for each task its name, a range count, then a start and an end
 * int per range. The constructor loads the file at once, and a missing file or a different flag
 * leaves the list empty. SaveToFile rewrites the whole file and returns false if any exception
 * occurs. FindTimedTask returns the index of the first task with the given name, or -1.
 * TimedTaskItem.Sort orders a task's ranges by start time in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;


namespace SmartControlLib
{
    public class TimedTasks
    {
        public string FileName;
        /// <summary>
        /// Must equal the first int of the file for LoadFromFile to accept it.
        /// </summary>
        public int Flag { get; set; }
        public List<TimedTaskItem> Items { get; set; }

        public TimedTasks(int _Flag, string _FileName)
        {
            Flag = _Flag;
            FileName = _FileName;
            Items = new List<TimedTaskItem>();
            LoadFromFile();
        }
        ~TimedTasks()
        {
            Items.Clear();
        }
        public bool SaveToFile()
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file before the list is written.
                fs = new FileStream(FileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8);

                StreamReadWrite.WriteInt(bw, Flag);
                StreamReadWrite.WriteInt(bw, Items.Count);
                for (int i = 0; i < Items.Count; i++)
                {
                    StreamReadWrite.WriteString(bw, Items[i].TaskName);
                    // The range count comes before the ranges so that LoadFromFile knows how many
                    // pairs to read.
                    StreamReadWrite.WriteInt(bw, Items[i].RunTime.Count);
                    for (int k = 0; k < Items[i].RunTime.Count; k++)
                    {
                        StreamReadWrite.WriteInt(bw, Items[i].RunTime[k].StartTime);
                        StreamReadWrite.WriteInt(bw, Items[i].RunTime[k].EndTime);
                    }
                }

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
        public void LoadFromFile()
        {
            Items.Clear();
            if (!File.Exists(FileName)) return;
            // Errors from opening the file or reading the header are not caught here and reach the
            // caller, including the constructor.
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs, Encoding.UTF8);

            int flag = StreamReadWrite.ReadInt(br);
            if (flag != Flag)
            {
                br.Close(); br.Dispose();
                fs.Close(); fs.Dispose();
                return;
            }

            int count = StreamReadWrite.ReadInt(br);
            Items.Clear();
            for (int i = 0; i < count; i++)
            {
                // Stops early when the file holds fewer tasks than its count claims.
                if (fs.Position >= fs.Length)
                {
                    break;
                }
                try
                {
                    //创建
                    TimedTaskItem item = new TimedTaskItem();
                    // The item is added before its fields are read, so a read that fails partway
                    // leaves a partly filled last task in the list.
                    Items.Add(item);
                    item.TaskName = StreamReadWrite.ReadString(br);
                    int rangeCount = StreamReadWrite.ReadInt(br);

                    for (int k = 0; k < rangeCount; k++)
                    {
                        var time = new TimeRange();
                        time.StartTime = StreamReadWrite.ReadInt(br);
                        time.EndTime = StreamReadWrite.ReadInt(br);
                        item.RunTime.Add(time);
                    }
                }
                catch
                {
                    // After a failed read the loop stops, and the tasks read so far are kept.
                    break;
                }
            }
            br.Close(); br.Dispose();
            fs.Close(); fs.Dispose();
        }

        public int FindTimedTask(string taskname)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Exact, case-sensitive match; the first matching index wins.
                if (Items[i].TaskName ==taskname)
                    return i;
            }
            return -1;
        }
    }

    public class TimedTaskItem
    {
        public string TaskName;
        public List<TimeRange> RunTime { get; set; }                    //启用时间段

        public TimedTaskItem()
        {
            TaskName = "";
            RunTime = new List<TimeRange>();
        }

        /// <summary>
        /// An exchange sort by StartTime that swaps the values of two TimeRange objects rather than
        /// the objects; starts 30, 10, 20 become 10, 20, 30, and because ties are swapped too,
        /// equal starts don't keep their order.
        /// </summary>
        public void Sort()
        {
            for (int i = 0; i < RunTime.Count - 1; i++)
            {
                for (int j = i + 1; j < RunTime.Count; j++)
                {
                    if (RunTime[i].StartTime >= RunTime[j].StartTime)
                    {
                        int tsi = RunTime[i].StartTime;
                        int tei = RunTime[i].EndTime;
                        RunTime[i].StartTime = RunTime[j].StartTime;
                        RunTime[i].EndTime = RunTime[j].EndTime;
                        RunTime[j].StartTime = tsi;
                        RunTime[j].EndTime = tei;
                    }
                }
            }
        }
    }

    public class TimeRange
    {
        public int StartTime { get; set; }
        public int EndTime { get; set; }

        /// <summary>
        /// A new range starts as 0 to 0 until its fields are set.
        /// </summary>
        public TimeRange()
        {
            StartTime = 0;
            EndTime = 0;
        }
    }
}
