/*
 * Keeps a list of scene plan entries and stores it in a binary file through the StreamReadWrite
 * helpers: a flag, a count, then two booleans and three strings per entry. The constructor loads
 * the file right away, so a missing file or one whose flag differs leaves the list empty.
 * SaveToFile rewrites the whole file and returns false if any exception occurs. LoadFromFile stops
 * at end of file or at the first entry that fails to read, and keeps the entries read before it.
 * Both lookup methods return the first item whose plan file name matches exactly, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SmartControlLib
{
    public class ScenePlans
    {
        public string FileName;
        /// <summary>
        /// Must equal the first int in the file for LoadFromFile to accept it.
        /// </summary>
        public int Flag { get; set; }
        public List<ScenePlansItem> Items { get; set; }
        public ScenePlans(int _Flag, string _FileName)
        {
            Flag = _Flag;
            FileName = _FileName;
            Items = new List<ScenePlansItem>();
            // Loading runs inside the constructor, so FileName and Flag must be set before this
            // call.
            LoadFromFile();
        }
        ~ScenePlans()
        {
            Items.Clear();
        }

        public bool SaveToFile()
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file, so the file always holds exactly the
                // current list.
                fs = new FileStream(FileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8);

                StreamReadWrite.WriteInt(bw, Flag);
                // LoadFromFile reads this count back to know how many entries to expect.
                StreamReadWrite.WriteInt(bw, Items.Count);
                for (int i = 0; i < Items.Count; i++)
                {
                    StreamReadWrite.WriteBoolean(bw, Items[i].Used);
                    StreamReadWrite.WriteBoolean(bw, Items[i].Visible);
                    StreamReadWrite.WriteString(bw, Items[i].PlanFileName);
                    StreamReadWrite.WriteString(bw, Items[i].BlackList);
                    StreamReadWrite.WriteString(bw, Items[i].WhiteList);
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
            // Exceptions from opening the file or reading the header are not caught here and reach
            // the caller, including the constructor.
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
                // Stops early when the file holds fewer entries than its count claims.
                if (fs.Position >= fs.Length)
                {
                    break;
                }
                try
                {
                    //创建场景联动策略队列节点
                    ScenePlansItem item = new ScenePlansItem();
                    item.Used = StreamReadWrite.ReadBoolean(br);           //是否启用
                    item.Visible = StreamReadWrite.ReadBoolean(br);         //是否手机程序可视
                    item.PlanFileName = StreamReadWrite.ReadString(br);       //联动策略方案文件名
                    item.BlackList = StreamReadWrite.ReadString(br);         //黑名单
                    item.WhiteList = StreamReadWrite.ReadString(br);         //白名单
                    Items.Add(item);
                }
                catch
                {
                    // An entry that fails partway is dropped, because Add runs only after all five
                    // fields are read.
                    break;
                }
            }
            br.Close(); br.Dispose();
            fs.Close(); fs.Dispose();
        }

        public ScenePlansItem FindScenePlansItem(string fn)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Plain string equality, so the match is case-sensitive.
                if (Items[i].PlanFileName == fn) return Items[i];
            }
            return null;
        }

        public ScenePlansItem FindItem(string itemfilename)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].PlanFileName == itemfilename) return Items[i];
            }
            return null;
        }
    }

    public class ScenePlansItem
    {
        public bool Used { get; set; }                        //是否启用
        public bool Visible { get; set; }                     //是否手机程序可视
        public string PlanFileName { get; set; }       //联动策略方案文件名
        public string BlackList { get; set; }                  //黑名单
        public string WhiteList { get; set; }                  //白名单
        /// <summary>
        /// Empty strings instead of null give every new item a value for each of the three string
        /// fields written by SaveToFile.
        /// </summary>
        public ScenePlansItem()
        {
            Used = false;
            Visible = false;
            PlanFileName = "";
            BlackList = "";
            WhiteList = "";
        }
    }
}
