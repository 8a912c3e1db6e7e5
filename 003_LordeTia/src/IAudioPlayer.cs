using System.Runtime.InteropServices;

namespace LordeTia
{
    /// <summary>
    /// ComVisible exposes this interface to COM clients. Reordering or removing members changes the
    /// COM layout those clients bind to.
    /// </summary>
    [ComVisible(true)]
    public interface IAudioPlayer
    {
        void InitAudioPlayerDefault();
        /// <summary>
        /// 返回音乐文件长度
        /// </summary>
        /// <param name="fn">java要conver成c#的string,不能用vb的cStr返回，否则出错</param>
        /// <returns>java返回int给world是可用的</returns>
        int GetAudioFileDuration(string fn);
        /// <summary>
        /// 播放文件
        /// </summary>
        /// <param name="audioFile"></param>
        /// <param name="startTime">ms</param>
        /// <returns></returns>
        bool  PlayAudioFile(string audioFile, int startTime, int Volume);
        /// <summary>
        /// The current time is in milliseconds, the same unit as PlayAudioFile's startTime.
        /// </summary>
        int GetCurrentTime();
        void SetCurrentTime(int ms);
        void SetVolume(int vol);
    }
}
