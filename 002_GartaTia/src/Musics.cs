/*
 * MusicItem is one playlist entry whose setters raise PropertyChanged, so bound views follow
 * edits. Musics holds the entries in play order and reads and writes them as XML through XmlFile.
 * It renumbers them with SetNumber after changes and uses NextMusic to pick the next entry to
 * play, wrapping past the end.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GartaTia
{
    /// <summary>
    /// 播放列表中的一首音乐
    /// </summary>
    public class MusicItem : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer builds each item with this constructor before reading it, so an entry
        /// whose XML lacks Volume or Used gets 100 and true.
        /// </summary>
        public MusicItem()
        {
            fileName = "";
            volume = 100;
            used = true;
        }

        private int sn;
        /// <summary>顺序号(1,2,3,……)</summary>
        public int SN
        {
            get { return sn; }
            set { sn = value; OnPropertyChanged(new PropertyChangedEventArgs("SN")); }
        }

        private string fileName;
        /// <summary>音乐文件</summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; OnPropertyChanged(new PropertyChangedEventArgs("FileName")); }
        }

        private int duration;
        /// <summary>时长，毫秒</summary>
        public int Duration
        {
            get { return duration; }
            set { duration = value; OnPropertyChanged(new PropertyChangedEventArgs("Duration")); }
        }

        private int volume;
        /// <summary>音量大小：0---100</summary>
        public int Volume
        {
            get { return volume; }
            set { volume = value; OnPropertyChanged(new PropertyChangedEventArgs("Volume")); }
        }

        private bool used;
        /// <summary>是否播放</summary>
        public bool Used
        {
            get { return used; }
            set { used = value; OnPropertyChanged(new PropertyChangedEventArgs("Used")); }
        }

        /// <summary>
        /// 复制到 item，包括顺序号（复制品作为当前播放项，其 SN - 1 记为最后播放位置）
        /// </summary>
        public void Copy(MusicItem item)
        {
            // Fields are written directly, bypassing the setters, so the target raises no
            // PropertyChanged for the copied values.
            item.sn = sn;
            item.fileName = fileName;
            item.duration = duration;
            item.volume = volume;
            item.used = used;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// 音乐播放列表，PlayList\*.music
    /// </summary>
    public class Musics
    {
        /// <summary>
        /// 返回或存放播放列表的文件名
        /// </summary>
        public string FileName;
        public List<MusicItem> Items;

        public Musics()
        {
            Items = new List<MusicItem>();
        }

        /// <summary>
        /// 静态方法。从指定的文件读取播放列表；文件不存在或无法读取时为空列表。
        /// </summary>
        static public Musics Load(string FileName)
        {
            Musics musics = XmlFile.Load<Musics>(FileName) ?? new Musics();
            // The name is set even when loading failed, so a later Save creates the file at that
            // path.
            musics.FileName = FileName;
            return musics;
        }

        /// <summary>
        /// 保存播放列表到文件
        /// </summary>
        public bool Save()
        {
            return XmlFile.Save(FileName, this);
        }

        /// <summary>
        /// 重排顺序号(1,2,3,……)
        /// </summary>
        public void SetNumber()
        {
            // Each assignment goes through the SN setter and raises PropertyChanged. With three
            // items the numbers become 1, 2, 3, whatever they were before.
            for (int i = 0; i < Items.Count; i++)
                Items[i].SN = i + 1;
        }

        /// <summary>
        /// lastPosition 之后第一首要播放的音乐（到末尾从头再找，最后是 lastPosition 本身）；
        /// lastPosition 为 -1 时从头开始；没有时返回 -1
        /// </summary>
        public int NextMusic(int lastPosition)
        {
            int row = lastPosition + 1;
            // A last position at or past the end starts from 0, just as -1 does.
            if (row >= Items.Count) row = 0;
            // The scan visits every index once, wrapping with the modulo. With 5 items and
            // lastPosition 1 it checks 2, 3, 4, 0, 1, so the last played item is chosen only when
            // no other is Used. An empty list skips the loop and gives -1.
            for (int i = 0; i < Items.Count; i++)
            {
                int next = (row + i) % Items.Count;
                if (Items[next].Used) return next;
            }
            return -1;
        }
    }
}
