/*
 * Holds the mutable playback state of one item in public fields: its type, its start, end and
 * play-start times, its list index, its file name, a free-play flag and a fade-out flag.
 */
namespace LordeTia
{
    /// <summary>
    /// 幕的播放状态
    /// </summary>
    public class OneJM
    {
        public bool FreePlay; //自选音乐，上行，下行务必要在播放前指定growmode
        public JmType jmType;
        public int startTime, endTime, startPlayTime;
        public int itemIndex; //音乐在列表中的序号
        public string FileName;
        /// <summary>
        /// 当前幕是否正在淡出。这里不用幕的FadeOuting,而是缓存下幕的状态，另置fadeOuting
        /// ，为降低运行中JM曲目不停产生JM对象的GC回收压力
        /// </summary>
        public bool fadeOuting;
    }
   
}
