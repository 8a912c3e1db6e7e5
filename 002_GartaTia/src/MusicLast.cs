/*
 * Keeps the last played position of each playlist name in memory. It is loaded once from an XML
 * file through XmlFile and written back whole on every AddListName, so GetLastPosition never
 * touches the file.
 */
using System.Collections.Generic;

namespace GartaTia
{
    /// <summary>
    /// 一个播放列表最后播放的位置
    /// </summary>
    public class MusicLastItem
    {
        public string Name;
        public int Position;
    }

    /// <summary>
    /// 各播放列表最后播放的位置，SHMusicLast.xml
    /// </summary>
    public class MusicLast
    {
        private string FileName;
        private List<MusicLastItem> Items;

        /// <summary>
        /// 从文件加载；文件不存在或无法读取时为空
        /// </summary>
        public MusicLast(string file)
        {
            FileName = file;
            Items = XmlFile.Load<List<MusicLastItem>>(file) ?? new List<MusicLastItem>();
        }

        /// <summary>
        /// 记录播放列表的位置（-1 为从头开始）并立即写文件：程序以结束进程的方式退出
        /// </summary>
        public void AddListName(string listName, int position)
        {
            // Names match exactly and case-sensitively, and only the first entry with a name is
            // used. An unknown name is appended, so each name gets one entry unless the file
            // itself held duplicates.
            MusicLastItem item = Items.Find(x => x.Name == listName);
            if (item == null)
            {
                item = new MusicLastItem { Name = listName };
                Items.Add(item);
            }
            item.Position = position;
            XmlFile.Save(FileName, Items);
        }

        /// <summary>
        /// 播放列表最后的位置，未记录的列表返回 -1
        /// </summary>
        public int GetLastPosition(string listName)
        {
            MusicLastItem item = Items.Find(x => x.Name == listName);
            return item == null ? -1 : item.Position;
        }
    }
}
