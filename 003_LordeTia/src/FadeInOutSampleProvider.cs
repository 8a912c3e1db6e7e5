using System;
using NAudio.Wave;

namespace LordeTia
{
    /// <summary>
    /// 淡入淡出: 自当前增益线性渐变到目标增益后保持，每次Read读出的采样经DataAvailable送出一份拷贝(波形显示用)。
    /// Fades are started on the UI thread while Read runs on the audio thread, so the state is locked.
    /// </summary>
    public class FadeInOutSampleProvider : ISampleProvider
    {
        private readonly object lockObject = new object();
        private readonly ISampleProvider source;
        private float gain, fadeTarget, fadeStep;
        private int fadeRemain; //渐变剩余帧数, 0 = 不在渐变中

        public FadeInOutSampleProvider(ISampleProvider source, bool initiallySilent)
        {
            this.source = source;
            gain = initiallySilent ? 0f : 1f;
        }

        public WaveFormat WaveFormat => source.WaveFormat;

        public event EventHandler<DataOutEventArgs> DataAvailable;

        /// <summary>
        /// 当前增益; 设置后下次Read生效, 并取消正在进行的渐变
        /// </summary>
        public float currentAmplifyFactor
        {
            get { lock (lockObject) return gain; }
            set { lock (lockObject) { gain = value; fadeRemain = 0; } }
        }

        /// <summary>
        /// Ramps from the gain now to target over ms of audio, then holds it; ms &lt;= 0 jumps at once.
        /// </summary>
        public void BeginFadeTo(int ms, float target)
        {
            lock (lockObject)
            {
                fadeRemain = (int)Math.Max(0, (long)ms * source.WaveFormat.SampleRate / 1000);
                fadeTarget = target;
                if (fadeRemain == 0) gain = target;
                else fadeStep = (target - gain) / fadeRemain;
            }
        }

        public void BeginFadeOut(int ms)
        {
            BeginFadeTo(ms, 0);
        }

        public int Read(float[] buffer, int offset, int count)
        {
            int read = source.Read(buffer, offset, count);
            int channels = source.WaveFormat.Channels;
            lock (lockObject)
            {
                for (int i = 0; i < read; i += channels)
                {
                    //同一帧的各声道用同一增益
                    for (int c = i; c < i + channels && c < read; c++) buffer[offset + c] *= gain;
                    if (fadeRemain > 0) gain = --fadeRemain == 0 ? fadeTarget : gain + fadeStep;
                }
            }
            var handler = DataAvailable;
            if (handler != null)
            {
                float[] copy = new float[read];
                Array.Copy(buffer, offset, copy, 0, read);
                handler(this, new DataOutEventArgs(copy, read, channels));
            }
            return read;
        }
    }
}
