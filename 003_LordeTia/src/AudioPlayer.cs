/*
 * Plays an audio file, spoken notices and a live microphone feed on one selected render device,
 * using NAudio for output and System.Speech for synthesis. Each of these streams is a sample chain
 * ending in a FadeInOutSampleProvider that feeds its own IWavePlayer: a WasapiOut on Windows Vista
 * and later, and a window-callback WaveOut on older systems. A device must be chosen first through
 * SetAudioDevice or InitAudioPlayerDefault, because on Vista and later the play methods return
 * false while audioDevice is null. Pause, Resume, Fade, FadeStop and Stop act on whichever of the
 * file, notice and microphone outputs exist. The waitResume flags let a stream be prepared without
 * starting, so that a later Resume starts it, while spoken hints use a fourth output with no fade
 * stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Mixer;
using NAudio.Wave;
using NAudio.MediaFoundation;
using NAudio.Codecs;

using NAudio.CoreAudioApi;
using System.Speech.Synthesis;
using System.Linq;
using NAudio.Wave.SampleProviders;

//版本要求：.NET Framework 4.0
namespace LordeTia
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class AudioPlayer : IAudioPlayer
    {
        #region Private fields and properties
        /// <summary>
        /// Output for the file stream; it is null when no file is open, and PlaybackState then
        /// reports Stopped.
        /// </summary>
        public IWavePlayer waveOut;
        public AudioFileReader reader;
        public MMDevice audioDevice;
        /// <summary>
        /// Last stage of the file chain; Pause, Resume, Fade, FadeStop and VolFactor send their
        /// level changes here.
        /// </summary>
        public FadeInOutSampleProvider fadeInOut;
        /// <summary>
        /// Endpoint ID taken from the device string in SetAudioDevice and compared with
        /// MMDevice.ID.
        /// </summary>
        public String mAudioID = "";
        /// <summary>
        /// Length in ms of the file opened by the last PlayAudioFile that got past the reader
        /// setup.
        /// </summary>
        public int Duration;
        MMDeviceCollection mmAudioDevices;
        SpeechSynthesizer notifysynth;
        /// <summary>
        /// Holds the synthesized wave data that readerNotify reads, so it has to stay open as long
        /// as the notice output plays.
        /// </summary>
        MemoryStream streamNotify;
        public WaveFileReader readerNotify;
        public IWavePlayer waveOutNotify;
        public FadeInOutSampleProvider fadeInOutNotify;
        /// <summary>
        /// Length in ms of the last text synthesized by PlayText.
        /// </summary>
        public int VoiceDuration;
        IWavePlayer waveOutHint;
        public WaveIn waveIn;
        /// <summary>
        /// Queue between the WaveIn capture callbacks and the read side of the microphone output.
        /// </summary>
        BufferedWaveProvider bufferedWaveProvider;
        public IWavePlayer waveOutMic;
        public FadeInOutSampleProvider fadeInOutMic;
        // Set while an output opened with play-at-once false has not been started; Resume starts it.
        bool waitResume, waitResumeNotify, waitResumeMic;
        #endregion

        #region Public properties
        /// <summary>
        /// Path of the last file that PlayAudioFile opened.
        /// </summary>
        public String AudioFile = "";
        /// <summary>
        /// Device master volume on a 0 to 100 scale, applied by PlayAudioFile only when
        /// SetMainVoolume is true.
        /// </summary>
        public int Volume = 100;
        //AudioFile 的音频波形的标量
        public float volFactor = 1f;
        /// <summary>
        /// Fade lengths in ms, clamped to at least 50 by their properties.
        /// </summary>
        private int mFadeInTime = 500;
        private int mFadeOutTime = 500;
        /// <summary>
        /// On Vista and later each entry is FriendlyName@ID, which SetAudioDevice splits; on XP
        /// each entry is a product name whose list index is the WaveOut device number.
        /// </summary>
        public List<String> AudioDevices = new List<string>();
        private string audioDeviceString = "";
        public string voiceUsed = "";
        public string voiceText = "";
        public int mSpeechVol = 100;
        /// <summary>
        /// Rate shared by PlayText and GetVoiceDuration, so a measured duration matches the spoken
        /// one; PlayHint takes its own rate.
        /// </summary>
        public int mSpeechRate = -2;
        //语音朗读通知音量,提醒音量，系统声音，用户语音的播放音量都独立控制
        //Microsoft Server Speech Text to Speech Voice (zh-CN, Huihui)
        public string VoineInfo = "";
        /// <summary>
        /// Level that the notice output fades up to when it starts or resumes.
        /// </summary>
        public float volFactorVoice = 1f;
        public List<String> InstalledVoices = new List<string>();

        public string TempWaveFile = "";
        /// <summary>
        /// List index equals the WaveIn device number that StartMicMonitor expects as micdevice.
        /// </summary>
        public List<String> WaveInDevices = new List<string>();
        #endregion

        #region Init functions
        public AudioPlayer()
        {
            // No device is selected here, so audioDevice stays null until SetAudioDevice or
            // InitAudioPlayerDefault runs.
            Init();
        }
        public AudioPlayer(string audioId)
        {
            Init();
            // The result is ignored; if the ID does not match, later play calls on Vista and later
            // return false.
            SetAudioDevice(audioId);
        }
        /// <summary>
        /// Fills the output, voice and capture lists; SetAudioDevice and StartMicMonitor look
        /// strings up in these lists.
        /// </summary>
        void Init()
        {
            GetAllDevices();
            GetAllVoices();
            GetCaptureDevices();
        }

        ~AudioPlayer()
        {
            // Only the file output is closed here; the notice, hint and microphone outputs are
            // left as they are.
            CloseWaveOut();
        }
        #endregion
        #region Old audio device functions,@2021-8-27
        //标记Desitination音量
        double desiredVolume = 70;
        /// <summary>
        /// Rebuilds AudioDevices; on Vista and later it also keeps mmAudioDevices, which
        /// GetAudioDevice and InitAudioPlayerDefault read.
        /// </summary>
        public void GetAllDevices()
        {//获得所有播放设备
            AudioDevices.Clear();
            if (Environment.OSVersion.Version.Major >= 6) // Vista and over
            {
                MMDeviceEnumerator DevEnum = new MMDeviceEnumerator();
                // Only active render endpoints are listed, so disabled or unplugged devices cannot
                // be chosen.
                mmAudioDevices = DevEnum.EnumerateAudioEndPoints(
                    DataFlow.Render, DeviceState.Active //此处与VLC/WMP不同,后两项比较好的组合
                    );
                for (int i = 0; i < mmAudioDevices.Count; i++)
                {
                    AudioDevices.Add(mmAudioDevices[i].FriendlyName + "@" + mmAudioDevices[i].ID);
                }
            }
            else //For XP system
            {
                for (int i = 0; i < WaveOut.DeviceCount; i++)
                {
                    var cap = WaveOut.GetCapabilities(i);
                    AudioDevices.Add(cap.ProductName);
                }
            }
        }
        /// <summary>
        /// Needs an exact match of the whole string and returns -1 when there is none; callers then
        /// fall back to device 0.
        /// </summary>
        private int XPGetAudioDriverNumber(string audioId)
        {
            for (int i = 0; i < AudioDevices.Count; i++)
            {
                if (AudioDevices[i] == audioId)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns whether the string names a known device; the string is stored either way and
        /// later drives the XP device number.
        /// </summary>
        public bool SetAudioDevice(string audioId)
        {
            audioDeviceString = audioId;
            //设备字串格式: xxxServiceName@1131321231
            if (Environment.OSVersion.Version.Major >= 6) // Vista and over
            {
                // For example, "Speakers@abc" gives mAudioID "abc"; a string with no '@' is used
                // whole as the ID.
                string[] nm = audioId.Split('@');
                if (nm.Length < 2)
                {
                    mAudioID = audioId;
                }
                else
                {
                    mAudioID = nm[1];
                }
                audioDevice = GetAudioDevice();
                // An open file output belongs to the previous device, so it is closed; the notice
                // and microphone outputs are not.
                CloseWaveOut();
                return audioDevice != null;
            }
            else
            {
                if (XPGetAudioDriverNumber(audioId) >= 0)
                {
                    CloseWaveOut();
                    return true;
                }
                else { return false; }
            }
        }
        /// <summary>
        /// Returns null when the ID is not among the active endpoints found by the last
        /// GetAllDevices.
        /// </summary>
        private MMDevice GetAudioDevice()
        {
            foreach (MMDevice device in mmAudioDevices)
            {
                if (mAudioID == device.ID)
                {
                    return device;
                }
            }
            return null;
        }
        /// <summary>
        /// Opens the file only to read its length and returns 0 for a missing or unreadable file
        /// instead of throwing.
        /// </summary>
        public int GetAudioFileDuration(string audioFile)
        {
            if (!File.Exists(audioFile))
            {
                return 0;
            }
            try
            {
                using (var reader = new AudioFileReader(audioFile))
                {
                    TimeSpan timeLength = reader.TotalTime;
                    return (int)timeLength.TotalMilliseconds;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Clamps to 0..1 before writing the endpoint master level, so out-of-range values do not
        /// reach the device.
        /// </summary>
        private void SetDeviceVolume(MMDevice device, float percent)
        { //percent is float,scale must (0~1)
            float scalar = percent;
            if (scalar < 0f)
            {
                scalar = 0f;
            }
            if (scalar > 1f)
            {
                scalar = 1f;
            }
            device.AudioEndpointVolume.MasterVolumeLevelScalar = scalar;
        }
        private void SetDeviceVolume(MMDevice device, int HundredInt)
        {
            // For example, 80 becomes 0.8 and 150 becomes 1.5, which the float overload clamps to
            // 1.
            float percent = (HundredInt) / 100.0f;
            SetDeviceVolume(device, percent);
        }
        private void SetDeviceVolume(MMDevice device, String HundredStr)
        { //暂不考虑非MMDevice设备
            // Unparsable text keeps the current level.
            float percent = device.AudioEndpointVolume.MasterVolumeLevelScalar;
            float parsed;
            if (float.TryParse(HundredStr, out parsed))
            {
                // For example, "65" gives 0.65.
                percent = parsed / 100.0f;
            }
            SetDeviceVolume(device, percent);
        }
        /// <summary>
        /// Closes the file, notice and microphone outputs at once with no fade; a playing hint is
        /// left running.
        /// </summary>
        public void Stop()
        {
            CloseWaveOut();
            CloseVoiceOut();
            StopMicMonitor();
        }
        /// <summary>
        /// Stops the microphone at once, but the file and notice outputs only get a fade-out over
        /// ms and are not stopped.
        /// </summary>
        public void FadeStop(int ms=1000)
        {
            StopMicMonitor();
            if (waveOut != null && waveOut.PlaybackState == PlaybackState.Playing)
            {
                fadeInOut.BeginFadeOut(ms);
            }
            if (waveOutNotify != null && waveOutNotify.PlaybackState == PlaybackState.Playing)
            {
                fadeInOutNotify.BeginFadeOut(ms);
            }
        }
        /// <summary>
        /// percent also goes to the microphone mixer control, so it changes the capture level, not
        /// only the output level.
        /// </summary>
        public void Fade(int percent,int ms = 200)
        {
            if (waveOutMic != null && volumeControl != null)
            {
                volumeControl.Percent = percent;
            }
            if (waveOut != null && waveOut.PlaybackState == PlaybackState.Playing)
            {
                // For example, percent 50 gives 0.5; volFactor is not changed, so a later Resume
                // returns to the old level.
                fadeInOut.BeginFadeTo(ms,percent/100.0f);
            }
            if (waveOutNotify != null && waveOutNotify.PlaybackState == PlaybackState.Playing)
            {
                fadeInOutNotify.BeginFadeTo(ms, percent / 100.0f);
            }
        }
        /// <summary>
        /// Blocks the calling thread for about 300 ms.
        /// </summary>
        public void Pause()
        {
            if (waveOutMic != null && waveOutMic.PlaybackState == PlaybackState.Playing)
            {
                waveOutMic.Pause();
            }
            if (waveOut != null && waveOut.PlaybackState == PlaybackState.Playing)
            {
                fadeInOut.BeginFadeTo(200,0);
            }
            if (waveOutNotify != null && waveOutNotify.PlaybackState == PlaybackState.Playing)
            {
                fadeInOutNotify.BeginFadeTo(200, 0);
            }
            
            // The wait is longer than the 200 ms fades just requested, so they can run before
            // Pause halts the outputs.
            System.Threading.Thread.Sleep(300);
            if (waveOut != null)
            {
                waveOut.Pause();
            }
            if (waveOutNotify != null)
            {
                waveOutNotify.Pause();
            }
        }
        /// <summary>
        /// Returns true if any stream is restarted; the microphone branch returns true whenever its
        /// output exists, even when it does not restart.
        /// </summary>
        public bool Resume()
        {
            bool result = false;
            if (waveOutMic != null)
            {
                // A Stopped output is restarted only while its waitResume flag is set, so a stream
                // that played to its end is not started again.
                if (waveOutMic.PlaybackState == PlaybackState.Paused || waveOutMic.PlaybackState == PlaybackState.Playing || waitResumeMic)
                {
                    waitResumeMic = false;
                    waveOutMic.Play();
                    fadeInOutMic.BeginFadeTo(50, 1.0f);
                }
                // Puts back the capture level, which Fade may have changed.
                if (volumeControl != null) volumeControl.Percent = MicrophoneLevel;
                result = true;
            }
            if (waveOut != null)
            {
                if (waveOut.PlaybackState == PlaybackState.Paused || waveOut.PlaybackState == PlaybackState.Playing || waitResume)
                {
                    waitResume = false;
                    waveOut.Play();
                    fadeInOut.BeginFadeTo(300, volFactor);
                    result = true;
                }
            }
            if (waveOutNotify != null)
            {
                if (waveOutNotify.PlaybackState == PlaybackState.Paused || waveOutNotify.PlaybackState == PlaybackState.Playing || waitResumeNotify)
                {
                    waitResumeNotify = false;
                    waveOutNotify.Play();
                    fadeInOutNotify.BeginFadeTo(300, volFactorVoice);
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Setting it while a file chain exists moves the live level there over 50 ms, for example
        /// 0.8 for SetVolume(80).
        /// </summary>
        public float VolFactor
        {
            get {
                    return volFactor;
                }
            set {
                    volFactor = value;
                if (fadeInOut != null)
                {
                    fadeInOut.BeginFadeTo(50, volFactor);
                }
                }
        }
        /// <summary>
        /// Needs a file opened by PlayAudioFile, because it reads and seeks reader directly; values
        /// are in ms.
        /// </summary>
        public int CurrentTime
        {
            get
            {
                return (int)reader.CurrentTime.TotalMilliseconds;
            }
            set
            {
                reader.CurrentTime = new TimeSpan(0, 0, 0, 0, value);
            }
        }
        /// <summary>
        /// For example, setting 20 stores 50.
        /// </summary>
        public int FadeInTime
        {
            get
            {
                return mFadeInTime;
            }
            set
            {
                mFadeInTime = value;
                if (mFadeInTime < 50)
                {
                    mFadeInTime = 50;
                }
            }
        }
        public int FadeOutTime
        {
            get
            {
                return mFadeOutTime;
            }
            set
            {
                mFadeOutTime = value;
                if (mFadeOutTime < 50)
                {
                    mFadeOutTime = 50;
                }
            }
        }
        /// <summary>
        /// Covers the file output only; the notice and microphone outputs have their own state
        /// properties.
        /// </summary>
        public PlaybackState PlaybackState
        {
            get
            {
                if (waveOut == null)
                {
                    return PlaybackState.Stopped;
                }
                return waveOut.PlaybackState;
            }
        }
        /// <summary>
        /// Errors while stopping or disposing are swallowed, so closing never throws to the caller.
        /// </summary>
        private void CloseWaveOut()
        {
            waitResume = false;
            try
            {
                if (waveOut != null)
                {
                    waveOut.Stop();
                    waveOut.Dispose();
                    waveOut = null;
                }
                if (reader != null)
                {
                    reader.Dispose();
                    reader = null;
                }
                // The fade stage has nothing to dispose, so only the reference is cleared.
                if (fadeInOut != null)
                {
                    fadeInOut = null;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Always closes the old output first, so only one file output exists at a time.
        /// </summary>
        private bool CreateWaveOut(String audioFile)
        {
            CloseWaveOut();
            int latency = 100;
            bool useEventSync = false;
            try
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    AudioClientShareMode shareMode = AudioClientShareMode.Shared;
                    // Shared mode without event sync (WasapiOut then waits by sleeping), with
                    // 100 ms latency.
                    waveOut = new WasapiOut(audioDevice, shareMode, useEventSync, latency);
                }
                else //XP system
                {
                    var callbackInfo = WaveCallbackInfo.NewWindow();
                    WaveOut woutXP = new WaveOut(callbackInfo);
                    // An unknown device string falls back to WaveOut device 0.
                    int i = XPGetAudioDriverNumber(audioDeviceString);
                    if (i < 0) i = 0;
                    woutXP.DeviceNumber = i;
                    woutXP.DesiredLatency = latency;
                    waveOut = woutXP;
                }
                
                // This adds the handlers subscribed at this moment; handlers added to
                // OnPlaybackStopped later take effect only from the next output.
                if (OnPlaybackStopped != null)
                {
                    waveOut.PlaybackStopped += OnPlaybackStopped;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Raised by the file output when it stops, including when CloseWaveOut stops it.
        /// </summary>
        public event EventHandler<StoppedEventArgs> OnPlaybackStopped;

        /// <summary>
        /// PlayAudioFile
        /// </summary>
        /// <param name="audioFile"></param>
        /// <param name="startTime"></param>
        /// <param name="SetMainVoolume">output device volume control</param>
        /// <returns></returns>
        public bool PlayAudioFile(String audioFile, int startTime, bool SetMainVoolume,bool playAtonce = true)
        {
            // Checks run in order: device chosen, file present, output created; any failure
            // returns false before a reader is opened.
            if (Environment.OSVersion.Version.Major >= 6 && audioDevice == null)
            {
                return false;
            }

            if (!File.Exists(audioFile))
            {
                return false;
            }

            if (!CreateWaveOut(audioFile))
            {
                return false;
            }

            try
            {
                // Chain: file reader, then SampleChannel (forced to stereo), then a metering
                // stage, then fadeInOut, which the output plays.
                reader = new AudioFileReader(audioFile);
                Duration = (int)reader.TotalTime.TotalMilliseconds;
                SampleChannel sampleChannel = new SampleChannel(reader, true);

                MeteringSampleProvider meteringProvider = new MeteringSampleProvider(sampleChannel);

                fadeInOut = new FadeInOutSampleProvider(meteringProvider,true);

                waveOut.Init(fadeInOut);
                AudioFile = audioFile;
            }
            catch 
            {
                return false;
            }

            try
            {
                // currentAmplifyFactor is set to 0 before playback starts; BeginFadeTo then moves
                // the level toward volFactor over FadeInTime ms.
                fadeInOut.currentAmplifyFactor = 0;
                if (startTime > 0)
                {
                    // For example, startTime 90000 starts playback 1:30 into the file; 0 or a
                    // negative value keeps the start.
                    reader.CurrentTime = TimeSpan.FromMilliseconds(startTime);
                }
                if (SetMainVoolume)
                {
                    // Changes the whole endpoint's master volume, which affects every stream on
                    // that device.
                    SetDeviceVolume(audioDevice,Volume);
                }

                // With playAtonce false the output is initialized but silent until Resume sees
                // waitResume and starts it.
                waitResume = !playAtonce;
                if (playAtonce) // PlayAudioFile
                {
                    waveOut.Play();
                    fadeInOut.BeginFadeTo(FadeInTime, volFactor);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Voice Notify Functions
        /// <summary>
        /// Covers the notice output only.
        /// </summary>
        public PlaybackState VoicePlaybackState
        {
            get
            {
                if (waveOutNotify == null)
                {
                    return PlaybackState.Stopped;
                }
                return waveOutNotify.PlaybackState;
            }
        }
        /// <summary>
        /// Needs a notice opened by PlayText.
        /// </summary>
        public int VoiceCurrentTime
        {
            get
            {
                return (int)readerNotify.CurrentTime.TotalMilliseconds;
            }
            set
            {
                readerNotify.CurrentTime = new TimeSpan(0, 0, 0, 0, value);
            }
        }
        /// <summary>
        /// Only the voice names are kept; PlayText, PlayHint and GetVoiceDuration select voiceUsed
        /// only if it is one of these names.
        /// </summary>
        public void GetAllVoices()
        {
            using (var synth = new SpeechSynthesizer())
            {                //获取Voice设备
                InstalledVoices.Clear();
                foreach (var voice in synth.GetInstalledVoices())
                {
                    var info = voice.VoiceInfo;
                    InstalledVoices.Add(info.Name);
                }
            }
        }
        /// <summary>
        /// Errors while closing are swallowed, as in CloseWaveOut.
        /// </summary>
        private void CloseVoiceOut()
        {
            waitResumeNotify = false;
            try
            {
                if (waveOutNotify != null)
                {
                    waveOutNotify.Stop();
                    waveOutNotify.Dispose();
                    waveOutNotify = null;
                }
                if (readerNotify != null)
                {
                    readerNotify.Dispose();
                    readerNotify = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns "" when no installed voice has this name.
        /// </summary>
        public string GetVoineInfo(string voicedriver) 
        {
            using (var synth = new SpeechSynthesizer())
            {
                //获取Voice设备
                foreach (var voice in synth.GetInstalledVoices())
                {
                    var info = voice.VoiceInfo;
                    if (info.Name == voicedriver)
                    {
                        return "语言：" + info.Culture.DisplayName + "   性别：" +info.Gender.ToString() +"  年龄：" + info.Age.ToString() + "\r\n" + "简介：" + info.Description;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Synthesizes the whole text into memory without playing it, using the same voice, volume
        /// and rate as PlayText, and returns the length in ms.
        /// </summary>
        public int GetVoiceDuration(string voiceText)
        {
            //无声音播放中进行朗读,根据朗读时间计算tts音频时长
            var speech = new SpeechSynthesizer();
            if (InstalledVoices.Contains(voiceUsed))
            {
                speech.SelectVoice(voiceUsed);
            }
            speech.Volume = mSpeechVol;
            speech.Rate = mSpeechRate;
            var stream = new MemoryStream();
            speech.SetOutputToWaveStream(stream);
            speech.Speak(voiceText);
            speech.SetOutputToNull();
            speech.Dispose();
            speech = null;
            // Rewinds so the wave reader starts at the header written by the synthesizer.
            stream.Position = 0;

            WaveFileReader tmp = new WaveFileReader(stream);
            var windowsMonoTotalTime = (int)tmp.TotalTime.TotalMilliseconds;
            stream.Dispose();
            return windowsMonoTotalTime;
        }

        /// <summary>
        /// Synthesis finishes before any output exists, so long text delays the return. The earlier
        /// notice output is stopped and closed first.
        /// </summary>
        public bool PlayText(String stxt,int startTime,bool playAtonce=true)
        {
            // On Vista and later this returns false before any synthesis when no device is chosen.
            if (Environment.OSVersion.Version.Major >= 6 && audioDevice == null)
            {
                return false;
            }
            CloseVoiceOut();

            //语音播放的通知音频设备的初始化，此功能其他的subSysytem如果需要此语音通知功能，可以使用本组I/O接口+SpeechSynthesizer + VoiceInfo组合使用         
            if (notifysynth != null) notifysynth.Dispose();
            notifysynth = new SpeechSynthesizer();
            // If voiceUsed is not installed, the synthesizer keeps its default voice.
            if (InstalledVoices.Contains(voiceUsed))
            {
                notifysynth.SelectVoice(voiceUsed);
            }
            notifysynth.Volume = mSpeechVol; // 满格音量(0~100)           
            notifysynth.Rate = mSpeechRate;
            streamNotify = new MemoryStream();
            notifysynth.SetOutputToWaveStream(streamNotify);
            notifysynth.Speak(stxt);
            notifysynth.SetOutputToNull();
            notifysynth.Dispose();
            notifysynth = null;
            voiceText = stxt;
            // The stream is rewound but kept open in streamNotify, because readerNotify reads from
            // it during playback.
            streamNotify.Position = 0;           
            readerNotify = new WaveFileReader(streamNotify);
            VoiceDuration = (int)readerNotify.TotalTime.TotalMilliseconds;
            SampleChannel sampleChannel = new SampleChannel(readerNotify, true);
            MeteringSampleProvider meteringProvider = new MeteringSampleProvider(sampleChannel);
            fadeInOutNotify = new FadeInOutSampleProvider(meteringProvider, true);
            // Starts at 0, like the file chain; the later BeginFadeTo moves the level toward
            // volFactorVoice.
            fadeInOutNotify.currentAmplifyFactor = 0;
            try
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Notice output: shared mode, no event sync, 100 ms latency; the XP branch
                    // below uses 200 ms.
                    waveOutNotify = new WasapiOut(audioDevice, AudioClientShareMode.Shared, false, 100);
                }
                else //XP system
                {
                    var callbackInfo = WaveCallbackInfo.NewWindow();
                    WaveOut woutXP = new WaveOut(callbackInfo);
                    int i = XPGetAudioDriverNumber(audioDeviceString);
                    if (i < 0) i = 0;
                    woutXP.DeviceNumber = i;
                    woutXP.DesiredLatency = 200;
                    waveOutNotify = woutXP;
                }
                waveOutNotify.Init(fadeInOutNotify);
                // Subscribed on each new output; CloseVoiceOut disposes the previous one before
                // this runs.
                waveOutNotify.PlaybackStopped += new EventHandler<StoppedEventArgs>(waveOutNotify_PlaybackStopped);
                if (startTime > 0)
                {
                    try
                    {
                       // A seek error is ignored, so the notice still plays from its start.
                       readerNotify.CurrentTime = TimeSpan.FromMilliseconds(startTime);
                    }
                    catch { }
                }

                // Same deferred start as PlayAudioFile, through waitResumeNotify.
                waitResumeNotify = !playAtonce;
                if (playAtonce) //PlayText
                {
                    waveOutNotify.Play();                    
                    fadeInOutNotify.BeginFadeTo(FadeInTime, volFactorVoice); 
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Passes the notice output's stop to OnVoiceSpeechCompleted with the same sender and
        /// arguments.
        /// </summary>
        void waveOutNotify_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (OnVoiceSpeechCompleted != null)
            {
                OnVoiceSpeechCompleted(sender, e);
            }
        }
        public event EventHandler<StoppedEventArgs> OnVoiceSpeechCompleted;

        public event EventHandler<StoppedEventArgs> OnHintSpeechCompleted;
        /// <summary>
        /// Speaks a short hint on its own output with no fade stage and returns nothing; on Vista
        /// and later it does nothing when no device is chosen.
        /// </summary>
        public void PlayHint(String sHint, int Rate = 0)
        {
            if (Environment.OSVersion.Version.Major >= 6 && audioDevice == null)
            {
                return;
            }

            WaveFileReader hintReader;
            var speech = new SpeechSynthesizer();
            if (InstalledVoices.Contains(voiceUsed))
            {
                speech.SelectVoice(voiceUsed);
            }
            speech.Volume = mSpeechVol;
            // Rate is taken from the argument, not mSpeechRate, so hints keep their own speed.
            speech.Rate = Rate;
            var stream = new MemoryStream();
            speech.SetOutputToWaveStream(stream);
            speech.Speak(sHint);
            speech.SetOutputToNull();
            speech.Dispose();
            speech = null;
            stream.Position = 0;
            hintReader = new WaveFileReader(stream);
            // Only the hint output is replaced; the file and notice outputs keep playing.
            if (waveOutHint != null) waveOutHint.Dispose();
            if (Environment.OSVersion.Version.Major >= 6)
            {
                waveOutHint = new WasapiOut(audioDevice, AudioClientShareMode.Shared, false, 100);
            }
            else //XP system
            {
                var callbackInfo = WaveCallbackInfo.NewWindow();
                WaveOut woutXP = new WaveOut(callbackInfo);
                int i = XPGetAudioDriverNumber(audioDeviceString);
                if (i < 0) i = 0;
                woutXP.DeviceNumber = i;
                woutXP.DesiredLatency = 100;
                waveOutHint = woutXP;
            }
            // Each call stops and closes the previous hint output before making a new one.
            waveOutHint.Init(hintReader);
            waveOutHint.Play();//这个没有平滑淡入效果
            // The handler is attached right after Play.
            waveOutHint.PlaybackStopped += new EventHandler<StoppedEventArgs>(waveOutHint_PlaybackStopped);
        }

        /// <summary>
        /// Stops the hint output but keeps it, so the next PlayHint disposes it.
        /// </summary>
        public void StopPlayHint()
        {
            if (waveOutHint != null)
            {
                waveOutHint.Stop();
            }
        }
        /// <summary>
        /// Passes the hint output's stop to OnHintSpeechCompleted.
        /// </summary>
        void waveOutHint_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (OnHintSpeechCompleted!= null)
            {
                OnHintSpeechCompleted(sender, e);
            }
        }
        #endregion

        #region Some public Static Functions
        /// <summary>
        /// Builds a free .wav path in the temp folder without creating the file; for example,
        /// "song.mp3" gives song.wav, then song(1).wav, song(2).wav while earlier names exist.
        /// </summary>
        public static String GetTempWavePathFileName(string fileName)
        {
            string temp = System.IO.Path.GetTempPath();
            string prefix = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string suffix = ".wav";
            string r = temp + prefix + suffix;
            int i = 0;
            while (File.Exists(r))
            {
                r = temp + prefix + string.Format("({0})", ++i) + suffix;
            }
            return r;
        }       
        #endregion

        #region Mic Monitor Functions
        /// <summary>
        /// Device order here follows WaveIn device numbers, which StartMicMonitor uses.
        /// </summary>
        public void GetCaptureDevices()
        {
            WaveInDevices.Clear();
            for (int n = 0; n < WaveIn.DeviceCount; n++)
            {
                var cap = WaveIn.GetCapabilities(n);
                WaveInDevices.Add(cap.ProductName);
            }
        }
        public PlaybackState WaveInbackState
        {
            get
            {
                if (waveOutMic == null)
                {
                    return PlaybackState.Stopped;
                }
                return waveOutMic.PlaybackState;
            }
        }
        /// <summary>
        /// Plays the microphone live on the chosen output; vol is the capture level in percent.
        /// Returns false for a bad mic index, an unknown output string or no usable device.
        /// </summary>
        public bool StartMicMonitor(int micdevice, string audiodevice,double vol = 100,bool playAtOnce = true)
        {
            if (micdevice <0 || micdevice >= WaveIn.DeviceCount)
            {
                return false;
            }
            // The output string must be in AudioDevices, but it is only used to pick a device when
            // none is chosen yet; otherwise the current audioDevice is kept.
            int i = AudioDevices.IndexOf(audiodevice);
            if (i <0 )
            {
                return false;
            }
            if (audioDevice == null)
            {
                SetAudioDevice(audiodevice);
            }
            if (audioDevice == null)
            {
                return false;
            }
            // Any earlier monitor is torn down first, so one capture and one mic output exist at a
            // time.
            StopMicMonitor();
            waveIn = new WaveIn();
            waveIn.DeviceNumber = micdevice;
            waveIn.BufferMilliseconds = 50;
            // Capture is 44.1 kHz stereo in 50 ms buffers, and the buffer uses the same format, so
            // samples pass through unchanged.
            waveIn.WaveFormat = new WaveFormat(44100, 2);
            bufferedWaveProvider = new BufferedWaveProvider(waveIn.WaveFormat);
            // When the output falls behind, new samples are dropped instead of throwing.
            bufferedWaveProvider.DiscardOnBufferOverflow = true;
            
            if (Environment.OSVersion.Version.Major >= 6)
            {
                waveOutMic = new WasapiOut(audioDevice, AudioClientShareMode.Shared, false, 50);
            }
            else //XP system
            {
                var callbackInfo = WaveCallbackInfo.NewWindow();
                WaveOut woutXP = new WaveOut(callbackInfo);
                int i2 = XPGetAudioDriverNumber(audioDeviceString);
                if (i2 < 0) i2 = 0;
                woutXP.DeviceNumber = i2;
                woutXP.DesiredLatency = 100;
                waveOutMic = woutXP;
            }

            SampleChannel sampleChannel = new SampleChannel(bufferedWaveProvider, true);
            MeteringSampleProvider meteringProvider = new MeteringSampleProvider(sampleChannel);
            fadeInOutMic = new FadeInOutSampleProvider(meteringProvider, true);
            // The level starts at 1, unlike the file and notice chains, so the feed is heard at
            // once.
            fadeInOutMic.currentAmplifyFactor = 1f;
            
            waveOutMic.Init(fadeInOutMic);
            
            waitResumeMic = !playAtOnce;
            if (playAtOnce)
            {
                waveOutMic.Play();
                fadeInOutMic.BeginFadeTo(50, 1); 

            }
            // Capture starts even when playAtOnce is false, but WaveInOnDataAvailable drops
            // samples until the output plays.
            waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(WaveInOnDataAvailable);
            waveIn.StartRecording();

            // Runs after capture starts and before MicrophoneLevel is set, so vol can reach a
            // control found here.
            TryGetVolumeControl();
            MicrophoneLevel = vol;
            return true;
        }
        /// <summary>
        /// Runs on capture callbacks; samples queue only while the mic output plays, so a paused
        /// monitor does not build up old audio.
        /// </summary>
        private void WaveInOnDataAvailable(object sender, WaveInEventArgs waveInEventArgs)
        {
            if (waveOutMic.PlaybackState == PlaybackState.Playing)
            {
                bufferedWaveProvider.AddSamples(waveInEventArgs.Buffer, 0, waveInEventArgs.BytesRecorded);
            }
        }
         /// <summary>
         /// Does nothing when no capture is open; volumeControl is not cleared, so MicrophoneLevel
         /// still writes to the old control.
         /// </summary>
         public void StopMicMonitor()
        {
            waitResumeMic = false;
            if (waveIn != null)
            {
                // Recording stops before waveOutMic is cleared, because the capture callback reads
                // waveOutMic.
                waveIn.StopRecording();
                bufferedWaveProvider.ClearBuffer();
                waveOutMic.Stop();
                waveOutMic.Dispose();
                waveIn.Dispose();
                waveIn = null;
                waveOutMic = null;
            }
        }

        /// <summary>
        /// Stores the percent even when no control exists, and StartMicMonitor's
        /// TryGetVolumeControl applies it later; errors when writing the control are ignored.
        /// </summary>
        public double MicrophoneLevel
        {
            get { return desiredVolume; }
            set { desiredVolume = value;
            if (volumeControl != null)
            {
                try
                {
                    volumeControl.Percent = value;
                }
                catch
                {
                }
            }
            }
        }
        //UnsignedMixerControl
        UnsignedMixerControl volumeControl;
        /// <summary>
        /// Finds a volume control for the open capture device; volumeControl stays unchanged when
        /// none matches, and it is null if the match is not an UnsignedMixerControl.
        /// </summary>
        private void TryGetVolumeControl()
        {
            int waveInDeviceNumber = waveIn.DeviceNumber;
            // on Vista and above we cannot filter by ComponentType, so we must iterate over all the controls
            if (Environment.OSVersion.Version.Major >= 6)
            {
                var mixerLine = waveIn.GetMixerLine();
                foreach (var control in mixerLine.Controls)
                {
                    if (control.ControlType == MixerControlType.Volume)
                    {
                        volumeControl = control as UnsignedMixerControl;
                        MicrophoneLevel = desiredVolume;
                        break;
                    }
                }
            }
            else
            {
                var mixer = new Mixer(waveInDeviceNumber);
                // The break leaves only the innermost loop, so a later microphone source or
                // destination with a volume control replaces the one found earlier.
                foreach (var destination in mixer.Destinations.Where(d => d.ComponentType == MixerLineComponentType.DestinationWaveIn))
                {
                    foreach (var source in destination.Sources.Where(source => source.ComponentType == MixerLineComponentType.SourceMicrophone))
                    {
                        foreach (var control in source.Controls.Where(control => control.ControlType == MixerControlType.Volume))
                        {
                            volumeControl = control as UnsignedMixerControl;
                            MicrophoneLevel = desiredVolume;
                            break;
                        }
                    }
                }
            }
        }
        #endregion
        #region Device and O/I initiated, for old subsystem (before 2021-8-27 )
        //可从AudioPlayer类隔离全部关系，供上层AudioPlus使用.---以完成
        public void InitAudioPlayerDefault()
        {
            //AudioDevices全局量,需要首先初始化
            audioDevice = mmAudioDevices[0];
            // The first active endpoint from GetAllDevices was just chosen; this needs Vista or
            // later and at least one device, and mAudioID is left unchanged.
            CloseWaveOut();
        }
        /// <summary>
        /// Volume here is a per-stream factor, for example 80 gives 0.8, and the device master
        /// volume is left alone.
        /// </summary>
        public bool PlayAudioFile(String audioFile, int startTime, int Volume)
        {
            VolFactor = Volume / 100.0f;
            return PlayAudioFile(audioFile, startTime, false);
        }
        public int GetCurrentTime()
        {
            return CurrentTime;
        }
        public void SetCurrentTime(int ms)
        {
            CurrentTime = ms;
        }
        /// <summary>
        /// Same scale as the overload above: percent divided by 100 into VolFactor.
        /// </summary>
        public void SetVolume(int vol)
        {
            VolFactor = vol / 100.0f;
        }

        #endregion
    }
}
