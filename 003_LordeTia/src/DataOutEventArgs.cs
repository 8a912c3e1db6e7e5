using System;

namespace LordeTia
{
    /// <summary>
    /// FadeInOutSampleProvider.DataAvailable 送出的采样: Buffer 为交错排列的 BufferLength 个采样, Channels 为声道数
    /// </summary>
    public class DataOutEventArgs : EventArgs
    {
        public DataOutEventArgs(float[] buffer, int bufferLength, int channels)
        {
            Buffer = buffer;
            BufferLength = bufferLength;
            Channels = channels;
        }
        public float[] Buffer { get; }
        public int BufferLength { get; }
        public int Channels { get; }
    }
}
