/*
 * Runs a scheduled audio station in one window. It loads today's music, voice-prompt and
 * time-signal lists from date-named files. It plays music alternately on two AudioPlayer instances
 * so the next track can be preloaded and cross-faded. Speech and clock audio, timed by a
 * one-second timer, interrupt the music and then resume it. A 100 ms timer drives progress
 * display, preloading and track switching, and a one-minute timer keeps run-time counters in HKCU
 * and applies the limits for unregistered use. Over TCP the window also reports and obeys
 * DO/AO/AI/SO/SI device states, and Window_Loaded must run first because it creates the players,
 * settings, lists and timers every handler uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.IO;
using System.Runtime.InteropServices;
using LordeTia;
using Microsoft.Win32;
using CommTools;
using SmartControlLib;
using System.Security.Principal;
using System.Diagnostics;
using System.Security.AccessControl;
using ManagedWifi;
using System.Net;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using TaskScheduler;
using System.Device.Location;
namespace GartaTia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Upper bound for a parsed channel number; GetChannelNumber clamps to it through
        /// MaxMusicChanells, so "channel=9" yields 6.
        /// </summary>
        const int MaxChanell = 6;
        /// <summary>
        /// Player currently carrying music; null until the first track starts, afterwards always
        /// one of AudioPlayer1 or AudioPlayer2.
        /// </summary>
        AudioPlayer mAudioPlayer;
        /// <summary>
        /// The two music players take turns: GetFreeAudioPlayer returns the one not in use, so the
        /// next track can load and fade in while the current one fades out.
        /// </summary>
        AudioPlayer AudioPlayer1;
        AudioPlayer AudioPlayer2;
        /// <summary>
        /// Separate player for time signals so they can sound over ducked music; its stop event
        /// resumes music through DealClockPlayStopped.
        /// </summary>
        AudioPlayer ClockPlayer;

        /// <summary>
        /// OS major version from GetWindowsVersion; values above 5 select Task Scheduler for
        /// autostart, lower values the Run registry key.
        /// </summary>
        int version = -1;
        /// <summary>
        /// Default id, replaced by an "appid=" command-line argument and copied into setting; sent
        /// with RUNTASK messages.
        /// </summary>
        private int AppId = 920;

        Setting setting = null;
        Config config = null;
        ConfigReg configreg = null;
        /// <summary>
        /// Overwritten in Window_Loaded by GetLockNumber, which returns true only for the argument
        /// "use=0". The daily track limit in Play and PlayFile applies only while this is false and
        /// bReged is false.
        /// </summary>
        Boolean bLocked = true;
        /// <summary>
        /// True when the MD5 of the running executable differs from the stored reference in
        /// configreg.nID; it colours lbDate red and lets CheckOnce end the process after a time
        /// threshold.
        /// </summary>
        Boolean bModified = false;
        /// <summary>
        /// MAC address of the preferred network adapter, shown in lbAddress and stored as the
        /// device's IEEE/MAC address in InitDeviceInfo.
        /// </summary>
        private string padMacAddress = "";


        System.Windows.Forms.NotifyIcon TrayIcon;
        WavePeaker wavePeaker;
        /// <summary>
        /// Unregistered users keep only the first 10 rows of music and voice lists. ShowPlayProcess
        /// also reuses the value as a 10 ms remaining-time threshold and as the initial remaining
        /// time when nothing is playing.
        /// </summary>
        const int MaxRows = 10;     //为免费用户的音乐最大数量
        /// <summary>
        /// Initialised from MaxChanell and used only as the clamp in GetChannelNumber.
        /// </summary>
        int MaxMusicChanells = MaxChanell;


        /// <summary>
        /// Row last written into lbNext. ShowNextJMInfo rewrites the label only when the found row
        /// differs, so setting this to -1 or -10 forces a refresh; -10 can never equal a search
        /// result.
        /// </summary>
        int nextrow = 0;
        /// <summary>
        /// -1 before any track, 0 when AudioPlayer1 carries music, 1 for AudioPlayer2;
        /// GetFreeAudioPlayer reads it to pick the other player.
        /// </summary>
        int whichPlayer = -1;
        ulong usingMinutes = 0;
        /// <summary>
        /// Tracks to play in the current run; 0 means no limit, because ShowPlayProcess keeps
        /// switching while playCounts == 0 or playCounts &gt; playedCounts.
        /// </summary>
        int playCounts = 0;
        /// <summary>
        /// Tracks started in the current run; shown as "played/total" in lbplayedCounts each
        /// second.
        /// </summary>
        int playedCounts = 0;
        /// <summary>
        /// Track now playing. Stop clears it, and the resume handlers and ShowPlayProcess do
        /// nothing while it is null.
        /// </summary>
        MusicItem CurrentPlayItem = null;
        /// <summary>
        /// Track already loaded into the free player and waiting to fade in. Null means nothing is
        /// preloaded, which lets ShowPlayProcess preload again.
        /// </summary>
        MusicItem LoadedPlayItem = null;
        MusicItem LastPlayItem = null;
        /// <summary>
        /// Set while a time signal plays; it blocks resuming music after a voice prompt, and
        /// ShowPlayProcess returns early so no switch happens meanwhile.
        /// </summary>
        Boolean IsPlayingClock = false;
        /// <summary>
        /// Set while a speech prompt plays; the clock-stop handler will not resume music while it
        /// is true.
        /// </summary>
        Boolean IsPlayingVoice = false;
        /// <summary>
        /// Path of the file that records the last played position of each playlist name, read by
        /// LoadMusicLast.
        /// </summary>
        String MusicLastFile = "";

        /// <summary>
        /// AllMusics is the list being played. editMusics is the separate list shown in the editor,
        /// so edits do not touch playback until saved and reloaded.
        /// </summary>
        Musics AllMusics;
        Musics editMusics;
        /// <summary>
        /// clockPlan is today's time-signal list and is checked every second; editclocklist is the
        /// editor copy.
        /// </summary>
        ClockList clockPlan;
        ClockList editclocklist;
        /// <summary>
        /// VoicePlaylist is today's timed speech list; VoiceEditlist is the editor copy, which is
        /// sorted before saving.
        /// </summary>
        VoiceList VoicePlaylist;
        VoiceList VoiceEditlist;
        /// <summary>
        /// Player that last received a speech prompt; ShowPlayProcess reads its voice duration and
        /// position to detect the end of speech.
        /// </summary>
        AudioPlayer voiceAudioPlayer = null;

        SolidColorBrush RedBrush = new SolidColorBrush(Colors.Red);
        SolidColorBrush BlueBrush = new SolidColorBrush(Colors.Blue);
        SolidColorBrush BlackBrush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// timer ticks every 100 ms for progress and switching; tmCheck ticks every second for the
        /// daily schedule. Both get their interval and handler in StartTimer and StartCheck.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        DispatcherTimer tmCheck = new DispatcherTimer();

        /// <summary>
        /// True while the progress slider thumb is held, so the 100 ms update does not move the
        /// slider under the user.
        /// </summary>
        Boolean isDragging = false;

        /// <summary>
        /// Row index where a drag in dgMusic started; dgMusic_Drop uses it as the source row.
        /// </summary>
        private int prevRowIndex;

        /// <summary>
        /// Total run minutes after which a modified executable is closed by CheckOnce.
        /// </summary>
        const int modifyTime = 600;
        /// <summary>
        /// Daily minutes allowed while unregistered; once ToadyRunMinutes reaches 600,
        /// CheckLegalTimes sets todayMusics to maxMusics so no further track starts that day.
        /// </summary>
        const int OneDayCanRunMinutes = 600;
        const int RegedMaxMinutes = 14400;

        /// <summary>
        /// Starts far from any real second so the first tmCheck tick sees a gap of 10 or more and
        /// jumps straight to the clock.
        /// </summary>
        int currentSecond = -1000;
        /// <summary>
        /// Daily track allowance when unregistered and not locked; Play and PlayFile refuse once
        /// todayMusics reaches it.
        /// </summary>
        int maxMusics = 40;
        /// <summary>
        /// Tracks started today, persisted in setting.todayMusics and reset by ShowTime when the
        /// stored run date is no longer today.
        /// </summary>
        int todayMusics = 0;
        /// <summary>
        /// File name without extension of the playing list; it is the key under which musiclast
        /// stores the last played position.
        /// </summary>
        string musicplaylistname = "";

        /// <summary>
        /// One-minute timer that drives run-time counting and licence checks through CheckOnce.
        /// </summary>
        public DispatcherTimer tmcount = new DispatcherTimer();
        /// <summary>
        /// Per-playlist last-position store. AddListName records a zero-based row, and
        /// GetLastPosition feeds FindNextJM and PlayLastMusic.
        /// </summary>
        MusicLast musiclast = null;

        /// <summary>
        /// Set by CheckReg and btnSure_Click when the stored code equals MakeRegCode of the
        /// hardware info, email and name.
        /// </summary>
        public Boolean bReged = false;
        /// <summary>
        /// Total minutes ever run, persisted in HKCU. RunMinutes starts at -1 so the first ShowTime
        /// call makes it 0, and the other counters are read back minus one for the same reason.
        /// </summary>
        int ServerRunMinutes = 0;
        int ToadyRunMinutes = 0;
        int RunMinutes = -1;
        /// <summary>
        /// Code computed from the current details and compared with the stored code.
        /// </summary>
        string sRegCode = "";
        /// <summary>
        /// Concatenated CPU, board and disk strings from systeminfo; the hardware part of the
        /// registration hash.
        /// </summary>
        public string sInfo = "";
        /// <summary>
        /// SMTP host used by both mail-sending methods.
        /// </summary>
        string emailsmpt = "smtp.163.com";
        /// <summary>
        /// Path of the registration text written before sending; client_SendCompleted opens it
        /// afterwards.
        /// </summary>
        string emailfile = "";
        //帮助
        string sAbout = "    物联网音乐及语音系统，运行在Window7及以上版本的操作系统中，要求.NET 4.0平台。是目前市面上简单易用的语音音乐播放系统之一。可作为多路（背景）音乐播放系统使用，也可作为专业的音频自动播出系统，还可以接入物联网智能监控系统，使用手机监控播放。能设置每天不同的播出列表，或者不同风格的播出节目。具有定时语音提醒、整点半点报时功能。你可随时用手机控制播出不同风格的音乐、播出音乐数量和音量大小，甚至启动多个播放系统（使用不同声卡，数量不限），让您的客厅、卧室、餐厅、花园同时播出不同的音乐，真正营造如痴如醉的音乐环境。试用版您可以无限期使用，但每天只能播放４０首音乐。系统支持本地和远程接入智慧家庭监控系统。互联网远程接入需要云平台支持，我们免费提供云通信服务程序，云虚拟机由用户自己购买（不同云服务商，价格有所不同，每年几百元到上千元）。\r\n如果满意，您可以购买注册码消除限制。购买流程是：\r\n    通过支付宝支付9.99元人民币。把您电脑注册用的硬件信息发给作者。我们把软件注册码通过电子邮件或QQ发给您。注册后即可正常永久使用！。\r\n    重要提示：注册码，仅限在注册的电脑上使用，上面列表中的电脑硬件信息变化将导致注册码无效（邮箱和大名也一样，否则认为是另外一台电脑）！";
        public SystemInfo systeminfo = new SystemInfo();
        /// <summary>
        /// Letter sequence that Window_PreviewKeyDown accumulates while left Ctrl, Alt and Shift
        /// are held; a full match reveals the hidden registration controls.
        /// </summary>
        string spw = "IOTMUSICPLAYER";
        /// <summary>
        /// Letters typed so far towards spw; any key outside the accepted set, or releasing the
        /// modifiers, empties it.
        /// </summary>
        string sinput = "";

        /// <summary>
        /// Wi-Fi scanner, created lazily by GetCurrentAPAddress and cleared before each scan.
        /// </summary>
        WifiAps aps = null;

        public MainWindow()
        {
            // StartAsAdministrator runs after InitializeComponent. Without admin rights it starts
            // an elevated copy and kills this process, so only an elevated instance ever reaches
            // Window_Loaded.
            InitializeComponent();
            StartAsAdministrator();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Disables the parameter grid until SetWorkEditVisible re-enables it at the end of
            // loading.
            version = GetWindowsVersion();
            gridPara.IsEnabled = false;

            // Turns the install folder into a name token by swapping "\" for "-" and dropping ":"
            // and "#", so "C:\App\" becomes "C-App-". Prefixing the task name and Run-key value
            // with it keeps copies in different folders from sharing one autostart entry.
            string currentdir = System.AppDomain.CurrentDomain.BaseDirectory;
            string platformname = currentdir.Replace("\\", "-");
            platformname = platformname.Replace(":", "");
            platformname = platformname.Replace("#", "");
            PlatFormName = platformname + PlatFormName;
            autorunkeyName = platformname + autorunkeyName;

            // Creates the PlayList and ClockFile folders on first run; getTodayList and the save
            // dialogs expect PlayList to exist.
            string playlistdir = currentdir + "PlayList";
            if (!Directory.Exists(playlistdir)) Directory.CreateDirectory(playlistdir);
            playlistdir = currentdir + "ClockFile";
            if (!Directory.Exists(playlistdir)) Directory.CreateDirectory(playlistdir);


            // Prefers a wireless adapter's MAC and falls back to a wired PCI adapter; the result
            // is empty when neither is found.
            padMacAddress = GetWIFINetAdapterInfo(true);
            if (padMacAddress == "") padMacAddress = GetWIFINetAdapterInfo(false);
            lbAddress.Text = padMacAddress;


            string cmdargs = System.Environment.CommandLine;
            List<string> args = new List<string>(Environment.GetCommandLineArgs());
            string filepath = this.GetType().Assembly.Location;
            applicationexe = filepath;
            version = GetWindowsVersion();
            // Shows the autostart state from whichever mechanism this OS uses: a scheduled task on
            // version 6 and later, the Run key otherwise.
            if (version > 5)
                chkAutoRun.IsChecked = TaskExists(PlatFormName);
            else
                chkAutoRun.IsChecked = AutoRunExists(autorunkeyName);

            // GetLockNumber and GetAppid scan the raw argument array.
            bLocked = GetLockNumber(args.ToArray());
            AppId = GetAppid(args.ToArray());
            MusicLastFile = AppDomain.CurrentDomain.BaseDirectory + "\\SHMusicLast.xml";
            LoadMusicLast();
            string mdentity = "0";
            // Keeps hashing its own executable, one second apart, until the helper returns
            // something other than "0", which the code treats as the file not yet fully written.
            while (true)
            {
                mdentity = MD5Hash.GetMD5HashFromFile(filepath);     //获取自身的指纹
                if (mdentity == "0")  //文件没有写完
                {
                    Thread.Sleep(1000);
                }
                else
                    break;
            }
            // configreg holds the reference fingerprint, version and product name; config holds
            // the registration email, name and code.
            configreg = ConfigReg.Loadconfigs(AppDomain.CurrentDomain.BaseDirectory + "\\RmtMusicPlayer.xml");
            config = Config.Loadconfigs(AppDomain.CurrentDomain.BaseDirectory + "\\RmtMusicPlayerReg.xml");

            // The settings load before anything reads them. AppId from the command line overrides
            // the stored value.
            setting = Setting.LoadSettings(AppDomain.CurrentDomain.BaseDirectory + "RmtMusicPlayerSet.xml");
            setting.AppId = AppId;
            // Started with the argument "smarthomemusicplayer", the program stores its current
            // hash as the reference, so bModified below becomes false for this build.
            if (args.Contains("smarthomemusicplayer"))     // 只有开发者用这个参数编译的软件
            {
                configreg.nID = mdentity;
                configreg.sVersion = GetProductVersion();
                configreg.sProductionName = GetProductName();
                configreg.Save();
            }
            bModified = mdentity != configreg.nID;
            // Needs setting loaded, because device ids and descriptions are copied from it.
            LoadiotSubDeviceSystemInfo();
            this.Title = string.Format("{0} - {1}", setting.ChanellDes, GetProductName());
            if (args.Contains("visible=1"))
                this.Visibility = Visibility.Visible;

            // ShowRegInfo computes sInfo and bReged before the lists load, because LoadMusics and
            // LoadVoiceFile truncate lists to MaxRows depending on bReged.
            ShowRegInfo();
            ShowOther(false);

            // The players must exist before the device combo boxes fill, since the device, voice
            // and capture-device names come from AudioPlayer1.
            AudioPlayer1 = new AudioPlayer();
            AudioPlayer2 = new AudioPlayer();
            ClockPlayer = new AudioPlayer();
            mAudioPlayer = null;

            //加载所有的声卡驱动名
            cbAudioDevices.Items.Clear();
            for (int i = 0; i < AudioPlayer1.AudioDevices.Count; i++)
                cbAudioDevices.Items.Add(AudioPlayer1.AudioDevices[i]);


            cbVoiceDrivers.Items.Clear();
            for (int i = 0; i < AudioPlayer1.InstalledVoices.Count; i++) cbVoiceDrivers.Items.Add(AudioPlayer1.InstalledVoices[i]);
            cbWaveInDevices.Items.Clear();
            for (int i = 0; i < AudioPlayer1.WaveInDevices.Count; i++) cbWaveInDevices.Items.Add(AudioPlayer1.WaveInDevices[i]);

            // ApplySetting runs after the combo boxes are filled so it can select the saved
            // device, voice and microphone by name.
            ApplySetting();
                       
            wavePeaker = new WavePeaker(wave, 128, 32);
            // Today's lists, chosen by date through getTodayList, go to the player. The fixed
            // default files go to the editors.
            LoadTodayMusiclist();
            LoadEditMusicList(currentdir + "PlayList\\MusicList.music");
            LoadTodayVoicelist();
            LoadEditVoiceList(currentdir + "PlayList\\VoiceList.voice");
            LoadTodayClockList();
            LoadEditClockList(currentdir + "PlayList\\ClockList.clock");

            ShowInfo();
            // StartCheck and StartTimer only set interval and handler; the explicit Start calls
            // that follow begin ticking.
            StartCheck();
            tmCheck.Start();
            StartTimer();
            timer.Start();
            setting.Save();
            SetWorkEditVisible();
            // Location tracking starts with a 60 s TryStart timeout when enabled. The watcher and
            // its handler are created once and shared with StartWatcher.
            if (setting.chkLocation)
            {
                if (watcher == null)
                {
                    watcher = new GeoCoordinateWatcher();
                    watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(Watcher_PositionChanged);
                }
                watcher.TryStart(false, TimeSpan.FromMilliseconds(60000));
            }

            // Run-time counting starts before any playback and resets the run's track target to
            // unlimited.
            StartCounter();
            playCounts = 0;
            // With chkPlayAtOnce set, playback resumes after the last recorded position of today's
            // list.
            if (setting.chkPlayAtOnce)
            {
                PlayLastMusic();
            }
            // The tray icon is created after the title is set so it carries the same text. The
            // window can then be hidden and restored from the tray.
            Initializenotifyicon();
            if (setting.chkHide) Hide();
            // The connection timer starts in any case. A first connection is attempted only when
            // linking to the monitoring server is enabled.
            StartCheckConnection();
            tmCheckConnection.Start();
            if (setting.bLinkToSHP) TryConnection();


        }
        /// <summary>
        /// Adds a tray icon whose click toggles the window. A missing or unreadable "music1.ico" is
        /// ignored and the icon shows with no image.
        /// </summary>
        private void Initializenotifyicon()
        {
            TrayIcon = new System.Windows.Forms.NotifyIcon();
            try
            {
                TrayIcon.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "music1.ico");
            }
            catch
            {
            }
            TrayIcon.Text = this.Title;
            TrayIcon.Visible = true;
            TrayIcon.Click += new EventHandler(TrayIcon_Click);
        }

        /// <summary>
        /// Collapsing rather than closing keeps the app running with no window.
        /// </summary>
        private void TrayIcon_Click(object sender, EventArgs e)
        {
            if (this.Visibility == Visibility.Collapsed)
                this.Visibility = Visibility.Visible;
            else
                this.Visibility = Visibility.Collapsed;
        }

        private void ApplySetting()
        {
            // Copies stored registration details into the text boxes, today's track count into the
            // label and setting into the bound controls before any list loads.
            usingMinutes = Properties.Settings.Default.usingMinutes;

            //注册信息
            txtEmail.Text = config.sEmail;
            txtName.Text = config.sName;
            sRegCode = config.sRegCode;

            //常用数据初始化
            chkSpeakTime.IsEnabled = setting.bPlayHint;
            todayMusics = setting.todayMusics;
            lbMusicCounts.Text = todayMusics.ToString();
            // Several panels bind directly to setting, so edits made there change setting at once
            // and setting.Save persists them.
            sliderProgress.DataContext = setting;
            gridPara.DataContext = setting;
            plTCP.DataContext = setting;
            chkShowWave.DataContext = setting;

            //声卡驱动名初始化
            cbAudioDevices.SelectedIndex = cbAudioDevices.Items.IndexOf(setting.AudioDevice);
            // If the saved device name is not present, the first device is selected. Selecting it
            // fires cbAudioDevices_SelectionChanged, which stores the new name in setting.
            if (cbAudioDevices.SelectedIndex < 0) if (cbAudioDevices.Items.Count > 0) cbAudioDevices.SelectedIndex = 0;


            //加载语音设置
            cbVoiceDrivers.SelectedIndex = cbVoiceDrivers.Items.IndexOf(setting.SpeechVoice);


            //加载录音设备
            int devid = cbWaveInDevices.Items.IndexOf(setting.WaveInDevice);
            if (setting.WaveInDeviceID == devid)
                cbWaveInDevices.SelectedIndex = devid;
            else
            {
                if (setting.WaveInDeviceID < cbWaveInDevices.Items.Count)
                    cbWaveInDevices.SelectedIndex = setting.WaveInDeviceID;
            }
            //设置播放卡
            AudioPlayer1.SetAudioDevice(setting.AudioDevice);
            AudioPlayer2.SetAudioDevice(setting.AudioDevice);
            ClockPlayer.SetAudioDevice(setting.AudioDevice);
            AudioPlayer1.voiceUsed = setting.SpeechVoice;
            AudioPlayer2.voiceUsed = setting.SpeechVoice;
            ClockPlayer.voiceUsed = setting.SpeechVoice;

            SetWindowsPosition();
            // Restores the saved widths of the file-name columns in the music, clock and voice
            // grids; ReadyToClose stores them back.
            musichead.Width = (double)setting.HeadFileLen3;
            musichead3.Width = (double)setting.HeadFileLen3;

            clockhead2.Width = (double)setting.HeadFileLen4;
            clockhead.Width = (double)setting.HeadFileLen4;

            voicehead2.Width = (double)setting.HeadFileLen2;
            voicehead.Width = (double)setting.HeadFileLen2;
            // Event handlers are attached only when AudioPlayer1 found an output device. Without
            // one, the resume-after-speech and resume-after-clock paths run only through the
            // timeout checks in ShowPlayProcess.
            if (AudioPlayer1.audioDevice != null)
            {
                AudioPlayer1.OnVoiceSpeechCompleted += new EventHandler<StoppedEventArgs>(mAudioPlayer_OnVoiceSpeechCompleted);
                AudioPlayer1.OnPlaybackStopped += new EventHandler<StoppedEventArgs>(mAudioPlayer_OnPlaybackStopped);
                AudioPlayer1.OnHintSpeechCompleted += new EventHandler<StoppedEventArgs>(mAudioPlayer_OnHintSpeechCompleted);

                AudioPlayer2.OnVoiceSpeechCompleted += new EventHandler<StoppedEventArgs>(mAudioPlayer_OnVoiceSpeechCompleted);
                AudioPlayer2.OnPlaybackStopped += new EventHandler<StoppedEventArgs>(mAudioPlayer_OnPlaybackStopped);
                AudioPlayer2.OnHintSpeechCompleted += new EventHandler<StoppedEventArgs>(mAudioPlayer_OnHintSpeechCompleted);
                ClockPlayer.OnPlaybackStopped += new EventHandler<StoppedEventArgs>(ClockPlayer_OnPlaybackStopped);
            }

        }

        /// <summary>
        /// Only a stop caused by an exception is reported; the remote monitor then sees the DO
        /// state.
        /// </summary>
        void mAudioPlayer_OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                NotifyServerPlayState(null);
            }
        }

        void mAudioPlayer_OnHintSpeechCompleted(object sender, StoppedEventArgs e)
        {
        }

        void mAudioPlayer_OnVoiceSpeechCompleted(object sender, StoppedEventArgs e)
        {
            DealVoiceSpeechCompleted();
        }

        /// <summary>
        /// Clears the voice flag and resumes music only when a track is current and no time signal
        /// is still playing. Otherwise the clock handler resumes it later.
        /// </summary>
        private void DealVoiceSpeechCompleted()
        {
            IsPlayingVoice = false;
            lbHint.Text = DateWeekTool.NowTimeString() + "语音提示完毕";
            if (mAudioPlayer != null)
                if (CurrentPlayItem != null)
                    if (!IsPlayingClock)
                    {
                        lbHint.Text = "语音结束恢复播放: " + Path.GetFileName(CurrentPlayItem.FileName);
                        if (!mAudioPlayer.Resume())
                        {
                            ShowError("恢复播放意外失败");
                        }
                    }

        }

        void ClockPlayer_OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            DealClockPlayStopped();
        }

        /// <summary>
        /// Mirror of DealVoiceSpeechCompleted for the clock player: it resumes music unless a
        /// speech prompt is still playing.
        /// </summary>
        private void DealClockPlayStopped()
        {
            IsPlayingClock = false;
            lbHint.Text = DateWeekTool.NowTimeString() + "报时结束";
            if (mAudioPlayer != null)
                if (CurrentPlayItem != null)
                    if (!IsPlayingVoice)
                    {
                        lbHint.Text = "报时结束恢复播放: " + Path.GetFileName(CurrentPlayItem.FileName);
                        if (!mAudioPlayer.Resume())
                        {
                            ShowError("恢复播放意外失败");
                        }
                    }
        }


        /// <summary>
        /// Uses the first argument containing "channel=". It takes everything after its first 8
        /// characters, so the keyword is expected at the start. Non-numbers give 1, and the value
        /// is clamped to 1..MaxMusicChanells.
        /// </summary>
        private int GetChannelNumber(string[] args)
        {
            int channelnumber = 1;
            string keyword = "channel=";
            foreach (string s in args)
            {
                if (s.Contains(keyword))
                {
                    string subs = s.Substring(keyword.Length);
                    if (!int.TryParse(subs, out channelnumber))
                        channelnumber = 1;
                    if (channelnumber < 1)
                        channelnumber = 1;
                    if (channelnumber > MaxMusicChanells)
                        channelnumber = MaxMusicChanells;
                    break;
                }

            }
            return channelnumber;
        }

        /// <summary>
        /// Returns true only for an argument whose text after its first 4 characters is exactly
        /// "0", i.e. "use=0". With no such argument the result is false.
        /// </summary>
        private Boolean GetLockNumber(string[] args)
        {
            bool locked = false;
            string keyword = "use=";
            foreach (string s in args)
            {
                if (s.Contains(keyword))
                {
                    string subs = s.Substring(keyword.Length);
                    locked = subs == "0";
                    break;
                }
            }
            return locked;
        }
        /// <summary>
        /// Returns the current AppId when no argument contains "appid=". A non-numeric value leaves
        /// appid at 0, because TryParse zeroes it, unless a later argument parses.
        /// </summary>
        private int GetAppid(string[] args)
        {
            int appid = AppId;
            string keyword = "appid=";
            foreach (string s in args)
            {
                if (s.Contains(keyword))
                {
                    string subs = s.Substring(keyword.Length);
                    if (int.TryParse(subs, out appid))
                    {
                        break;
                    }
                }
            }
            return appid;
        }
        /// <summary>
        /// Status colours on the clock labels: the date turns red for a modified executable, the
        /// weekday red when not locked, and the time red when unregistered.
        /// </summary>
        private void ShowInfo()
        {
            if (bModified)
                lbDate.Foreground = new SolidColorBrush(Colors.Red);
            else
                lbDate.Foreground = new SolidColorBrush(Colors.Black);

            if (!bLocked)
                lbWeek.Foreground = new SolidColorBrush(Colors.Red);
            else
                lbWeek.Foreground = new SolidColorBrush(Colors.Black);

            if (!bReged)
                lbNowTime.Foreground = new SolidColorBrush(Colors.Red);
            else
                lbNowTime.Foreground = new SolidColorBrush(Colors.Black);
        }
        /// <summary>
        /// Raised by the player's fade stage on an audio thread; BeginInvoke moves the samples to
        /// the UI thread without blocking audio.
        /// </summary>
        private void fadeInOut_DataAvailable(object sender, DataOutEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new OnProcessWaveData(ProcessWaveData), e);
        }
        public delegate void OnProcessWaveData(DataOutEventArgs e);
        public delegate void OnShowMessage(string msg);
        /// <summary>
        /// Feeds the waveform one sample per frame, the first (left) channel. With 2 channels and 8
        /// samples, indices 0, 2, 4 and 6 are added.
        /// </summary>
        private void ProcessWaveData(DataOutEventArgs e)
        {
            if (!setting.chkShowWave) return;
            if (e.BufferLength > 0)
            {
                for (int i = 0; i < e.BufferLength / e.Channels; i++)
                    wavePeaker.Add(e.Buffer[e.Channels * i]);// //start at 0 add left channel only                
            }
        }

        /// <summary>
        /// Restores saved bounds before maximising, so un-maximising returns to the saved size.
        /// </summary>
        private void SetWindowsPosition()
        {
            Left = setting.wleft;
            Top = setting.wtop;
            this.Width = setting.wwidth;
            this.Height = setting.wheight;
            if (setting.wMax) WindowState = WindowState.Maximized;


        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AppOver();
        }
        /// <summary>
        /// Saves state, then kills its own process instead of a normal shutdown, so every exit path
        /// ends here regardless of remaining threads or timers.
        /// </summary>
        private void AppOver()
        {
            ReadyToClose();
            Process thisProc = Process.GetCurrentProcess();
            thisProc.Kill();
        }
        /// <summary>
        /// Order matters: the exit notice goes out while the connection is still open, Delayms
        /// pumps the dispatcher so it can be sent, and only then do the timers stop and the socket
        /// close. Failures in this block are ignored so settings still get saved.
        /// </summary>
        private void ReadyToClose()
        {

            TrayIcon.Visible = false;
            //断开远程控制系统
            try
            {
                IotDictionary json = new IotDictionary(SmartHomeChannel.SHFLAG);
                json.AddNameValue("cmd", IotMonitorProtocol.CLIENTEXIT);
                NotifySHM(json);
                Delayms(200);
                tmCheckConnection.Stop();
                tmCheck.Stop();
                timer.Stop();
                Thread.Sleep(100);
                Delayms(200);
                if (tcpClient != null)
                    tcpClient.Close();
                tcpClient.Dispose();
            }
            catch
            { }
            //关闭所有的音频播放通道
            if (mAudioPlayer != null)
                mAudioPlayer.Stop();

            // Window bounds are stored only when not maximised, visible and with Left above -1000,
            // so far off-screen positions are not saved as the next start position.
            if (setting != null)
            {
                setting.wMax = WindowState == WindowState.Maximized;
                if (!setting.wMax && this.Visibility == Visibility.Visible && Left > -1000)
                {
                    setting.wleft = Left;
                    setting.wtop = Top;
                    setting.wwidth = this.Width;
                    setting.wheight = this.Height;
                }
                setting.HeadFileLen3 = (int)musichead.Width.Value;
                setting.HeadFileLen4 = (int)clockhead.Width.Value;
                setting.HeadFileLen2 = (int)voicehead2.Width.Value;

                setting.Save();
            }

            // Writes the device description file so edits made during the session survive restart.
            if (iotSubDeviceSystem != null) iotSubDeviceSystem.SaveToFile(DeviceFileName);
        }

        private void position_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            DealDragCompleted();
        }
        /// <summary>
        /// Seeks only while playing, then clears isDragging so ShowPlayProcess resumes moving the
        /// slider.
        /// </summary>
        private void DealDragCompleted()
        {
            if (mAudioPlayer == null) return;
            if (mAudioPlayer.PlaybackState == PlaybackState.Playing)
            {
                mAudioPlayer.CurrentTime = (int)sliderProgress.Value;
            }
            isDragging = false;
        }
        private void position_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isDragging = true;
        }

        //参数为文件路径
        //返回值为：时间秒数，毫秒
        public int CalculateDuration(String file)
        {
            AudioPlayer ap = GetFreeAudioPlayer();
            return ap.GetAudioFileDuration(file);
        }
        public string GetProductVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        /// <summary>
        /// The product name comes from the assembly's description attribute. It appears in titles,
        /// mails and the registration hash, so changing that attribute changes every registration
        /// code.
        /// </summary>
        public string GetProductName()
        {
            System.Reflection.AssemblyDescriptionAttribute aa = (System.Reflection.AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(
                System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute));
            return aa.Description;
        }
        /// <summary>
        /// Applies the chosen output device to all three players and stores its name.
        /// </summary>
        private void cbAudioDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbAudioDevices.SelectedIndex < 0) return;
            SetAudioDriver(cbAudioDevices.SelectedIndex);
        }

        /// <summary>
        /// The chosen speech voice is stored and handed to all three players so hints, prompts and
        /// time signals share it.
        /// </summary>
        private void cbVoiceDrivers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVoiceDrivers.SelectedIndex < 0) return;
            setting.SpeechVoice = (string)cbVoiceDrivers.SelectedItem;
            AudioPlayer1.voiceUsed = setting.SpeechVoice;
            AudioPlayer2.voiceUsed = setting.SpeechVoice;
            ClockPlayer.voiceUsed = setting.SpeechVoice;
        }
        private void cbWaveInDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbWaveInDevices.SelectedIndex < 0) return;
            setting.WaveInDevice = (string)cbWaveInDevices.SelectedItem;
            setting.WaveInDeviceID = cbWaveInDevices.SelectedIndex;
        }

        private void sliderVol_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            SetVolFactor();
        }

        /// <summary>
        /// The slider controls whatever is audible, checked in this order: music, then speech, then
        /// microphone pass-through. Slider 75 gives factor 0.75 with a 500 ms fade and label "75";
        /// for the microphone the raw value is used.
        /// </summary>
        private void SetVolFactor()
        {
            if (mAudioPlayer == null) return;
            if (mAudioPlayer.PlaybackState == PlaybackState.Playing)
            {
                mAudioPlayer.volFactor = ((float)sliderVol.Value) / 100;
                mAudioPlayer.fadeInOut.BeginFadeTo(500, mAudioPlayer.volFactor);
                this.lbVolFactor.Text = String.Format("{0:00}", (int)(mAudioPlayer.volFactor * 100));
            }
            else
                if (mAudioPlayer.VoicePlaybackState == PlaybackState.Playing)
                {
                    mAudioPlayer.volFactorVoice = ((float)sliderVol.Value) / 100;
                    mAudioPlayer.fadeInOutNotify.BeginFadeTo(500, mAudioPlayer.volFactorVoice);
                    this.lbVolFactor.Text = String.Format("{0:00}", (int)(mAudioPlayer.volFactorVoice * 100));
                }
                else
                    if (mAudioPlayer.waveOutMic != null && mAudioPlayer.waveOutMic.PlaybackState == PlaybackState.Playing)
                    {
                        mAudioPlayer.MicrophoneLevel = (int)sliderVol.Value;
                        this.lbVolFactor.Text = string.Format("{0:00}", mAudioPlayer.MicrophoneLevel);
                    }
        }
        /// <summary>
        /// Also fires when code sets the slider, as Play and SetVolume do, so those assignments
        /// reapply the volume too.
        /// </summary>
        private void sliderVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetVolFactor();
        }


        /// <summary>
        /// Re-enumerates output devices and reselects the saved one; -1 leaves nothing selected.
        /// </summary>
        private void txtAudioDriver_Click(object sender, RoutedEventArgs e)
        {
            AudioPlayer1.GetAllDevices();
            cbAudioDevices.Items.Clear();

            for (int i = 0; i < AudioPlayer1.AudioDevices.Count; i++) cbAudioDevices.Items.Add(AudioPlayer1.AudioDevices[i]);
            cbAudioDevices.SelectedIndex = cbAudioDevices.Items.IndexOf(setting.AudioDevice);

        }
        private void btnVoiceDriver_Click(object sender, RoutedEventArgs e)
        {
            AudioPlayer1.GetAllVoices();
            cbVoiceDrivers.Items.Clear();

            for (int i = 0; i < AudioPlayer1.InstalledVoices.Count; i++) cbVoiceDrivers.Items.Add(AudioPlayer1.InstalledVoices[i]);
            cbVoiceDrivers.SelectedIndex = cbVoiceDrivers.Items.IndexOf(setting.SpeechVoice);
        }
        private void btnSelectMic_Click(object sender, RoutedEventArgs e)
        {
            AudioPlayer1.GetCaptureDevices();
            cbWaveInDevices.Items.Clear();

            for (int i = 0; i < AudioPlayer1.WaveInDevices.Count; i++) cbWaveInDevices.Items.Add(AudioPlayer1.WaveInDevices[i]);
            cbWaveInDevices.SelectedIndex = cbWaveInDevices.Items.IndexOf(setting.WaveInDevice);

        }
        //任务管理：
        //播放列表
        //播放播放列表
        //播放播放列表中的音乐文件
        #region 播放列表管理
        private void StartTimer()
        {
            timer.IsEnabled = false;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += new EventHandler(timer_Tick);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            ShowPlayProcess();
        }
        /// <summary>
        /// Manual play fades the old track over one second and starts the selected row. It records
        /// its zero-based position (SN - 1) and starts a new run with the configured count.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (dgmusicplaylist.SelectedIndex < 0) return;
            if (mAudioPlayer != null)
                mAudioPlayer.FadeStop(1000);
            PlayFile(AllMusics.Items[dgmusicplaylist.SelectedIndex]);
            if (CurrentPlayItem != null)
                musiclast.AddListName(musicplaylistname, CurrentPlayItem.SN - 1);
            LoadedPlayItem = null;
            playedCounts = 1;
            playCounts = setting.playcounts;
        }
        /// <summary>
        /// Remaining time starts at 10 ms, so with nothing playing the preload and switch tests
        /// below behave as if the track were ending.
        /// </summary>
        private void ShowPlayProcess()
        {
            if (mAudioPlayer == null) return;
            if (CurrentPlayItem == null) return;
            int reminder = MaxRows;
            if (mAudioPlayer.PlaybackState == PlaybackState.Playing)
            {
                lbTime.Text = DateWeekTool.MsToTimeStringMMSSmmm(mAudioPlayer.CurrentTime);
                if (!isDragging)
                    sliderProgress.Value = mAudioPlayer.CurrentTime;
                reminder = mAudioPlayer.Duration - mAudioPlayer.CurrentTime;
                if (reminder < 0) reminder = 0;
                lbLen.Text = DateWeekTool.MsToTimeStringMMSSmmm(reminder);
            }
            // While a time signal or speech is active the method returns early, so no preload or
            // switch happens. When the remaining time reaches zero it finishes them itself,
            // covering a missed stop event.
            if (IsPlayingClock)
            {
                nextrow = -1;
                int duration = ClockPlayer.Duration - ClockPlayer.CurrentTime;
                lbNext.Text = "正在报时" + duration;
                if (duration > 0)
                    return;
                else
                {
                    DealClockPlayStopped();
                    IsPlayingClock = false;
                }
            }
            if (IsPlayingVoice)
            {
                nextrow = -1;
                int duration = voiceAudioPlayer.VoiceDuration - voiceAudioPlayer.VoiceCurrentTime;
                lbNext.Text = "正在播放语音" + duration;
                if (duration > 0)
                    return;
                else
                {
                    DealVoiceSpeechCompleted();
                    IsPlayingVoice = false;
                }
            }

            // Preloads when the remaining time is within the overlap plus 3 s and nothing is
            // loaded yet. With moverlaytime 5000 the next track loads at 8 s left.
            ShowNextJMInfo();

            if (reminder <= (setting.moverlaytime + 3000) && LoadedPlayItem == null)
            {
                int next = FindNextJM();
                if (next >= 0)
                    PreLoadFreeMusic(next);
            }

            // At the overlap point the preloaded track starts if the run is unlimited or not yet
            // complete. Otherwise the music stops at 10 ms left, the state is reported and any
            // pending remote task runs.
            if (reminder <= setting.moverlaytime && LoadedPlayItem != null)
            {
                if (playCounts == 0 || playCounts > playedCounts)
                    Play();
                else
                    if (reminder <= MaxRows)
                    {
                        Stop();
                        NotifySHMDOState();
                        Delayms(200);
                        NotifyExecuteTask();
                    }
            }
        }
        /// <summary>
        /// Starts the preloaded track. Unregistered, unlocked users who reached maxMusics have the
        /// preload dropped and playback stopped, and the monitor gets an error and a state update.
        /// </summary>
        private void Play()
        {
            if (!bLocked)
                if (!bReged)
                    if (!(todayMusics < maxMusics))
                    {
                        LoadedPlayItem = null;
                        Stop();
                        NotifySHMError();
                        Delayms(200);
                        NotifySHMDOState();
                        return;
                    }
            if (LoadedPlayItem == null) return;
            // The old player fades out over the same overlap time the new one fades in, which
            // gives the crossfade.
            if (mAudioPlayer != null)
                mAudioPlayer.FadeStop(setting.moverlaytime);
            int second = GetCurrentSecond();
            // Fetches the free player before whichPlayer changes, then flips whichPlayer so the
            // next call returns the other player.
            mAudioPlayer = GetFreeAudioPlayer();
            whichPlayer = (mAudioPlayer == AudioPlayer1) ? 0 : 1;
            LastPlayItem = CurrentPlayItem;
            CurrentPlayItem = LoadedPlayItem;
            sliderVol.Value = (mAudioPlayer.volFactor) * 100;
            lbVolFactor.Text = String.Format("{0:00}", (int)(mAudioPlayer.volFactor * 100));

            //播放时加入语音提示
            string vhint = "";
            // Builds the spoken hint from the prefix and the file's base name, optionally with its
            // length. 185000 ms gives 3 minutes 5 seconds; 45000 ms has 0 whole minutes and takes
            // the seconds-only form, 45 seconds.
            if (setting.bPlayHint)
            {
                vhint = setting.prehint + Path.GetFileNameWithoutExtension(LoadedPlayItem.FileName);
                if (chkSpeakTime.IsChecked == true)
                {
                    if (LoadedPlayItem.Duration / 60000 > 0)
                        vhint += string.Format("。时长{0}分{1}秒", LoadedPlayItem.Duration / 60000, LoadedPlayItem.Duration / 1000 % 60);
                    else
                        vhint += string.Format("。时长{0}秒钟", LoadedPlayItem.Duration / 1000 % 60);
                }
            }
            if (vhint != "") mAudioPlayer.PlayHint(vhint, setting.voiceRate);

            lbLen.Text = DateWeekTool.MsToTimeStringMMSSmmm(mAudioPlayer.Duration);
            sliderProgress.Maximum = mAudioPlayer.Duration;
            sliderProgress.Value = 0;
            // Without an output device the track cannot start. The preload stays set, so the next
            // tick tries again.
            if (mAudioPlayer.waveOut == null)
            {
                ShowError("指定声卡没有找到");
                return;
            }
            mAudioPlayer.waveOut.Play();
            mAudioPlayer.fadeInOut.BeginFadeTo(setting.moverlaytime, mAudioPlayer.volFactor);
            // Subscribes the waveform feed on the player that now carries music.
            mAudioPlayer.fadeInOut.DataAvailable += new EventHandler<DataOutEventArgs>(fadeInOut_DataAvailable);

            musiclast.AddListName(musicplaylistname, CurrentPlayItem.SN - 1);
            lbHint.Text = string.Format("正在播放 :({0}){1}", CurrentPlayItem.SN, Path.GetFileName(CurrentPlayItem.FileName));

            NotifyServerPlayState(LoadedPlayItem);

            // Counts the track for the run and for today. Clearing LoadedPlayItem allows the next
            // preload, and -10 forces the next-track label to refresh.
            playedCounts++;
            LoadedPlayItem = null;
            nextrow = -10;
            todayMusics++;
            setting.todayMusics = todayMusics;
            lbMusicCounts.Text = todayMusics.ToString();
        }
        /// <summary>
        /// Shows the next used row after the stored position, or "Waiting..." when none is used,
        /// and rewrites the label only when the row changes.
        /// </summary>
        private void ShowNextJMInfo()
        {
            int next = FindNextJM();
            if (nextrow != next)
            {
                if (next < 0)
                    lbNext.Text = "下一播放: Waiting...";
                else
                {
                    MusicItem nextItem = AllMusics.Items[next];
                    lbNext.Text = string.Format("下一播放:({0}){1}", nextItem.SN, Path.GetFileName(nextItem.FileName));
                }
                nextrow = next;
            }
        }
        /// <summary>
        /// Circular search for the next row marked Used, starting after row. With 5 rows and row 4
        /// the search starts at 0; row -1 also starts at 0. It returns -1 for an empty list or when
        /// no row is Used.
        /// </summary>
        private int FindNextFreeJM(int row)
        {
            row++;
            if (row >= AllMusics.Items.Count) row = 0;
            for (int i = row; i < AllMusics.Items.Count; i++)
            {
                if (!AllMusics.Items[i].Used) continue;
                return i;
            }
            for (int i = 0; i < row; i++)
            {
                if (!AllMusics.Items[i].Used) continue;
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Continues from the position musiclast stored for this playlist, not from
        /// CurrentPlayItem, so remote jumps that rewrite that position change what comes next.
        /// </summary>
        private int FindNextJM()
        {
            return FindNextFreeJM(musiclast.GetLastPosition(musicplaylistname));
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Pauses rather than stops the player and clears CurrentPlayItem, which disables resume
        /// after speech or clock and freezes progress. The DO state sent afterwards reports
        /// playback off.
        /// </summary>
        private void Stop()
        {
            if (mAudioPlayer != null)
                mAudioPlayer.Pause();
            CurrentPlayItem = null;
            lbHint.Text = "音乐播放停止";
            lbInfo.Text = lbHint.Text;
            Delayms(50);
            NotifySHMDOState();
        }
        /// <summary>
        /// Starts the track AllMusics.NextMusic picks after the stored position and does nothing
        /// when it returns a negative row. Played count becomes 1 and the run target comes from
        /// setting.
        /// </summary>
        private void PlayLastMusic()
        {
            int lastposition = musiclast.GetLastPosition(musicplaylistname);
            int next;
            next = AllMusics.NextMusic(lastposition);
            if (next < 0) return;
            if (mAudioPlayer != null)
                mAudioPlayer.Stop();
            PlayFile(AllMusics.Items[next]);
            if (CurrentPlayItem != null)
                musiclast.AddListName(musicplaylistname, CurrentPlayItem.SN - 1);
            LoadedPlayItem = null;
            playedCounts = 1;
            playCounts = setting.playcounts;

        }
        #endregion
        //打开播放列表
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = false;
            openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            openFileDialog1.Filter = "音乐播放列表|*.music";
            openFileDialog1.FileName = "MusicList.music";
            openFileDialog1.CheckFileExists = false;
            if (openFileDialog1.ShowDialog() != true)
                return;
            //读取文件
            LoadMusics(openFileDialog1.FileName);
        }

        #region 每日任务
        /// <summary>
        /// Adds the Tick handler each call, so it must run only once.
        /// </summary>
        private void StartCheck()
        {
            tmCheck.IsEnabled = false;
            tmCheck.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmCheck.Tick += new EventHandler(tmCheck_Tick);
        }

        /// <summary>
        /// When the clock is within 10 s, currentSecond advances by exactly one per tick, so no
        /// second is skipped for the voice and clock matches even if ticks arrive late. At 100 with
        /// the clock at 102 it steps to 101, then 102. Larger gaps, such as the first tick or
        /// midnight wrap, jump directly.
        /// </summary>
        void tmCheck_Tick(object sender, EventArgs e)
        {
            int nows = GetCurrentSecond();
            if (currentSecond == nows) return;
            if (Math.Abs(nows - currentSecond) < 10)
                currentSecond++;
            else
                currentSecond = nows;

            lbNowTime.Text = DateWeekTool.SecondToTimeString(nows);
            lbDate.Text = DateWeekTool.DateToStr(DateTime.Now.Date);
            lbWeek.Text = DateWeekTool.GetWeekString(DateTime.Now.Date);
            lbplayedCounts.Text = playedCounts.ToString() + "/" + playCounts.ToString();
            DealVoice(currentSecond);
            DealClock(currentSecond);
            AutoLoadPlaylist();
            ShowInfo();
        }

        private void DealVoice(int second)
        {
            int next = VoiceArrived(second);
            if (next < 0) return;
            PlayVoice(VoicePlaylist.Items[next]);

        }

        private void DealClock(int second)
        {
            int next = ClockArrived(second);
            if (next < 0) return;
            PlayClock(clockPlan.Items[next]);
        }

        /// <summary>
        /// Reloads all three lists only on a tick that lands on second 0 of the day. The run then
        /// restarts unlimited with nothing preloaded.
        /// </summary>
        private void AutoLoadPlaylist()
        {
            if (!setting.chkAutoLoadJMB) return;
            int nows = (int)DateTime.Now.TimeOfDay.TotalSeconds;
            if (nows == 0)
            {
                LoadAllPlaylist();
                playCounts = 0;
                playedCounts = 0;
                nextrow = -1;
                LoadedPlayItem = null;
            }
        }
        private void LoadAllPlaylist()
        {
            LoadTodayMusiclist();
            LoadTodayVoicelist();
            LoadTodayClockList();
        }
        #endregion
        #region 音频接口
        private int GetCurrentSecond()
        {
            return (int)DateTime.Now.TimeOfDay.TotalSeconds;
        }

        /// <summary>
        /// Returns AudioPlayer1 before any track and when AudioPlayer2 carries music, else
        /// AudioPlayer2. It does not change whichPlayer; callers that start music set it.
        /// </summary>
        private AudioPlayer GetFreeAudioPlayer()
        {
            if (whichPlayer == -1 || whichPlayer == 1)
                return AudioPlayer1;
            else
                return AudioPlayer2;
        }
        /// <summary>
        /// Loads a copy of the row into the free player after stopping it. Later edits or reloads
        /// of AllMusics cannot change the pending track, and Play later starts its output.
        /// </summary>
        private void PreLoadFreeMusic(int row)
        {
            MusicItem item = new MusicItem();
            AllMusics.Items[row].Copy(item);
            AudioPlayer mplayer = GetFreeAudioPlayer();
            mplayer.Stop();
            lbHint.Text = string.Format("{0} 播放预载 ({1}){2}", DateWeekTool.NowTimeString(), item.SN, Path.GetFileName(item.FileName));
            mplayer.volFactor = (float)item.Volume / 100;
            mplayer.PlayAudioFile(item.FileName, 0, false, false);
            LoadedPlayItem = item;
        }

        private void NotifySHMError()
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            jd.AddNameValue("cmd", IotMonitorProtocol.ERRHINT);
            jd.AddNameValue("err", "今天的音乐播放数量已经用完。满意请购买应阁智能音乐播放系统");
            NotifySHM(jd);
        }
        #endregion


        /// <summary>
        /// Checks the path as given, then prefixed with the base folder; the current directory is
        /// set to that folder first so relative names resolve there. A missing file returns
        /// silently without changing state.
        /// </summary>
        public void PlayFile(MusicItem item)
        {

            string fn = item.FileName;
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            if (!File.Exists(fn))
                fn = AppDomain.CurrentDomain.BaseDirectory + fn;
            if (!File.Exists(fn))
                return;

            // Same daily limit as Play, with an explanatory hint added for the local user.
            if (!bLocked)
                if (!bReged)
                    if (!(todayMusics < maxMusics))
                    {
                        LoadedPlayItem = null;
                        Stop();
                        NotifySHMError();
                        lbHint.Text = "  家庭版音乐系统播放音乐数量有40首歌曲的限制 !满意请购买";
                        Delayms(200);
                        NotifySHMDOState();

                        return;
                    }
            // The day's counter rises before PlayAudioFile is tried, so a failed start still
            // counts towards the limit.
            todayMusics++;
            setting.todayMusics = todayMusics;
            lbMusicCounts.Text = todayMusics.ToString();
            // Stops the old track immediately, with no crossfade, and clears any preload so the
            // timer preloads again from the new position.
            if (mAudioPlayer != null)
                mAudioPlayer.Stop();
            mAudioPlayer = GetFreeAudioPlayer();
            whichPlayer = (mAudioPlayer == AudioPlayer1) ? 0 : 1;
            CurrentPlayItem = item;
            LastPlayItem = null;
            LoadedPlayItem = null;
            mAudioPlayer.volFactor = (float)item.Volume / 100;
            if (mAudioPlayer.PlayAudioFile(fn, 0, false, true))
            {
                sliderVol.Value = (mAudioPlayer.volFactor) * 100;
                string vhint = "";
                if (setting.bPlayHint)
                {
                    vhint = setting.prehint + Path.GetFileNameWithoutExtension(item.FileName);
                    if (chkSpeakTime.IsChecked == true)
                    {
                        if (item.Duration / 60000 > 0)
                            vhint += string.Format("。时长{0}分{1}秒", item.Duration / 60000, item.Duration / 1000 % 60);
                        else
                            vhint += string.Format("。时长{0}秒钟", item.Duration / 1000 % 60);
                    }
                }
                if (vhint != "") mAudioPlayer.PlayHint(vhint, setting.voiceRate);
                lbLen.Text = DateWeekTool.MsToTimeStringMMSSmmm(mAudioPlayer.Duration);
                sliderProgress.Maximum = mAudioPlayer.Duration;
                sliderProgress.Value = 0;
                mAudioPlayer.fadeInOut.DataAvailable += new EventHandler<DataOutEventArgs>(fadeInOut_DataAvailable);
                lbHint.Text = string.Format("正在播放 :({0}){1}", item.SN, Path.GetFileName(item.FileName));
                playedCounts++;
                lbInfo.Text = "正在播放音乐...";
            }
            else
            {
                lbHint.Text = "  播放音乐失败 !";
            }
            NotifyServerPlayState(item);
        }

        /// <summary>
        /// The item is not used; any play-state change is reported as the DO state.
        /// </summary>
        private void NotifyServerPlayState(MusicItem item)
        {
            NotifySHMDOState();
        }
        private void LoadTodayMusiclist()
        {
            string todaymusiclist = getTodayList(DateTime.Now.Date, "music", "MusicList.music");
            LoadMusics(todaymusiclist);
        }
        /// <summary>
        /// Looks in PlayList for a file named by full date as year-month-day, then month-day, then
        /// the weekday string, each with the given extension. The default name is returned without
        /// checking that it exists.
        /// </summary>
        private string getTodayList(DateTime date, string fileext, string defaultFilename)
        {
            int yy = date.Year;
            int mm = date.Month;
            int dd = date.Day;
            string week = DateWeekTool.GetWeekString(date);
            string basedir = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            string fn = basedir + string.Format("{0:0000}-{1:00}-{2:00}.{3}", yy, mm, dd, fileext);
            if (File.Exists(fn)) return fn;
            fn = basedir + string.Format("{0:00}-{1:00}.{2}", mm, dd, fileext);
            if (File.Exists(fn)) return fn;
            fn = basedir + week + "." + fileext;
            if (File.Exists(fn)) return fn;
            return basedir + defaultFilename;
        }
        /// <summary>
        /// The list name becomes the musiclast key. Unregistered users keep only the first MaxRows
        /// rows, removed from the end. SetNumber renumbers SN, the grid rebinds, and any preload
        /// from the old list is dropped.
        /// </summary>
        private void LoadMusics(string fn)
        {

            musicplaylistname = Path.GetFileNameWithoutExtension(fn);
            AllMusics = Musics.Load(fn);
            if (!bReged)
                for (int i = AllMusics.Items.Count - 1; i >= MaxRows; i--)
                {
                    AllMusics.Items.RemoveAt(i);
                }
            AllMusics.SetNumber();
            dgmusicplaylist.ItemsSource = null;
            dgmusicplaylist.ItemsSource = AllMusics.Items;
            txtFilename.Text = Path.GetFileName(AllMusics.FileName);
            nextrow = -1;
            LoadedPlayItem = null;
        }

        private void btOpenMusiclist_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = false;
            openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            openFileDialog1.Filter = "音乐播放列表|*.music";
            openFileDialog1.FileName = "MusicList.music";
            openFileDialog1.CheckFileExists = false;
            if (openFileDialog1.ShowDialog() != true)
                return;
            //读取文件
            LoadEditMusicList(openFileDialog1.FileName);
        }

        /// <summary>
        /// Rebinding with null first forces the grid to show the new list object.
        /// </summary>
        private void LoadEditMusicList(string fn)
        {
            editMusics = Musics.Load(fn);
            editMusics.SetNumber();
            dgMusic.ItemsSource = null;
            dgMusic.ItemsSource = editMusics.Items;
            lbEditMusicFile.Text = Path.GetFileName(editMusics.FileName);
        }
        /// <summary>
        /// The volume slider edits the selected editor row only, not the playing list.
        /// </summary>
        private void sldVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (editMusics == null) return;
            if (dgMusic.SelectedIndex < 0) return;
            editMusics.Items[dgMusic.SelectedIndex].Volume = (int)sldVol.Value;
        }
        /// <summary>
        /// Adds each chosen audio file with the default music volume, skipping files whose duration
        /// reads as 0, then renumbers and selects the last row.
        /// </summary>
        private void txtAddMusic_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = true;
            openFileDialog1.Filter = "音频文件|*.mp3;*.wma;*.wav";
            if (openFileDialog1.ShowDialog() != true)
                return;
            foreach (string fn in openFileDialog1.FileNames)
            {
                MusicItem item = new MusicItem();
                item.FileName = fn;
                item.Duration = CalculateDuration(item.FileName);
                if (item.Duration == 0)
                {
                    continue;
                }
                item.Volume = setting.musicVol;
                item.Used = true;
                editMusics.Items.Add(item);
            }

            editMusics.SetNumber();
            dgMusic.ItemsSource = null;
            dgMusic.ItemsSource = editMusics.Items;
            dgMusic.SelectedIndex = dgMusic.Items.Count - 1;

        }
        /// <summary>
        /// After deletion the same index stays selected if it still exists, otherwise the new last
        /// row.
        /// </summary>
        private void txtDelMusic_Click(object sender, RoutedEventArgs e)
        {
            int preindex = dgMusic.SelectedIndex;
            MusicItem item = dgMusic.SelectedItem as MusicItem;
            if (item == null) return;
            editMusics.Items.Remove(item);
            editMusics.SetNumber();
            dgMusic.ItemsSource = null;
            dgMusic.ItemsSource = editMusics.Items;
            if (preindex < dgMusic.Items.Count)
                dgMusic.SelectedIndex = preindex;
            else
                dgMusic.SelectedIndex = dgMusic.Items.Count - 1;
        }
        private void txtSaveMusic_Click(object sender, RoutedEventArgs e)
        {
            SaveMusicList();
        }
        private void SaveMusicList()
        {
            if (editMusics.Save())
                lbEditMusicFile.Text = DateWeekTool.NowTimeString() + " 保存OK : " + Path.GetFileName(editMusics.FileName);
            else
                lbEditMusicFile.Text = DateWeekTool.NowTimeString() + " 保存失败 : " + Path.GetFileName(editMusics.FileName);
        }
        private void dgMusic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgMusic.SelectedIndex < 0) return;
            sldVol.Value = editMusics.Items[dgMusic.SelectedIndex].Volume;
        }

        /// <summary>
        /// The weekday name is proposed as the file name, so getTodayList picks the list up on that
        /// weekday when no date-named file exists.
        /// </summary>
        private void txtSaveAsMusic_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            sfd.Filter = "音乐播放列表|*.music";
            sfd.FileName = "MusicList.music";
            string week = DateWeekTool.GetWeekString(DateTime.Now.Date);
            string basedir = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            string dayfn = basedir + week + ".music";
            sfd.CheckFileExists = false;
            sfd.FileName = Path.GetFileName(dayfn);
            if (sfd.ShowDialog() != true)
                return;
            editMusics.FileName = sfd.FileName;
            SaveMusicList();
        }
        /// <summary>
        /// A time signal starts early by its own length plus one second so it ends at its set time.
        /// Time 43200 with Duration 5000 gives 43194; Time 2 with Duration 5000 gives
        /// (2-1-5+86400)%86400 = 86396, the previous evening. The first used match wins.
        /// </summary>
        private int ClockArrived(int jmsecond)
        {
            int second = jmsecond % 86400;
            for (int i = 0; i < clockPlan.Items.Count; i++)
            {
                if (!clockPlan.Items[i].Used) continue;
                int t1 = (clockPlan.Items[i].Time - 1 - (clockPlan.Items[i].Duration / 1000) + 86400) % 86400;
                if (t1 == second)
                    return i;
            }
            return -1;
        }

        private void LoadTodayClockList()
        {
            string todayclocklist = getTodayList(DateTime.Now.Date, "clock", "ClockList.clock");
            LoadClockFile(todayclocklist);
        }

        /// <summary>
        /// Today's clock list loads with the voice from setting.female; the editor copy always
        /// loads with true.
        /// </summary>
        private void LoadClockFile(string fn)
        {
            clockPlan = ClockList.Load(fn, setting.female);
            dgClock.ItemsSource = null;
            dgClock.ItemsSource = clockPlan.Items;
            txtClockListFile.Text = "报时播放列表 : " + Path.GetFileName(clockPlan.FileName);
        }

        private void LoadEditClockList(string fn)
        {
            editclocklist = ClockList.Load(fn, true);
            editclocklist.SetNumber();
            dgEditClock.ItemsSource = null;
            dgEditClock.ItemsSource = editclocklist.Items;
            lbClockFile.Text = "编辑报时列表文件 : " + Path.GetFileName(editclocklist.FileName);
        }
        /// <summary>
        /// The grid button shows the current file name, which seeds the dialog when that file
        /// exists. The new duration is measured at once because ClockArrived relies on it.
        /// </summary>
        private void btnSelFile_Click(object sender, RoutedEventArgs e)
        {
            int preindex = dgEditClock.SelectedIndex;
            if (preindex < 0) return;
            Button button = sender as Button;
            if (button == null) return;

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "音频文件|*.wav;*.wma;*.mp3";
            if (File.Exists(button.Content.ToString()))
                openFileDialog1.FileName = button.Content.ToString();
            if (openFileDialog1.ShowDialog() != true)
                return;
            ClockItem item = editclocklist.Items[preindex];
            item.FileName = openFileDialog1.FileName;
            AudioPlayer plr = GetFreeAudioPlayer();
            item.Duration = plr.GetAudioFileDuration(item.FileName);
        }

        /// <summary>
        /// Marks every editor clock entry unused.
        /// </summary>
        private void btnAllNotUse_Click(object sender, RoutedEventArgs e)
        {
            foreach (ClockItem item in editclocklist.Items)
                item.Used = false;
        }

        /// <summary>
        /// Marks odd-numbered entries used and leaves the others as they are; btnHalfUse_Click does
        /// the same for even numbers.
        /// </summary>
        private void btnOneUse_Click(object sender, RoutedEventArgs e)
        {
            foreach (ClockItem item in editclocklist.Items)
                if (item.SN % 2 == 1)
                    item.Used = true;
        }

        private void btnHalfUse_Click(object sender, RoutedEventArgs e)
        {
            foreach (ClockItem item in editclocklist.Items)
                if (item.SN % 2 == 0)
                    item.Used = true;

        }
        private void btnCalTime_Click(object sender, RoutedEventArgs e)
        {
            CalTime();
        }
        /// <summary>
        /// Re-measures every editor entry's duration, needed after the entries are rebuilt for
        /// another voice.
        /// </summary>
        private void CalTime()
        {
            for (int i = 0; i < editclocklist.Items.Count; i++)
            {
                ClockItem item = editclocklist.Items[i];
                AudioPlayer plr = GetFreeAudioPlayer();
                item.Duration = plr.GetAudioFileDuration(item.FileName);
            }
        }
        private void btnOpenClock_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = false;
            openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            openFileDialog1.Filter = "报时列表文件|*.clock";
            openFileDialog1.FileName = "ClockList.clock";
            openFileDialog1.CheckFileExists = false;
            if (openFileDialog1.ShowDialog() != true)
                return;
            LoadEditClockList(openFileDialog1.FileName);

        }

        private void btnSaveClock_Click(object sender, RoutedEventArgs e)
        {
            SaveEditClockFile();
        }
        private void SaveEditClockFile()
        {
            if (editclocklist.Save())
                lbClockFile.Text = DateWeekTool.NowTimeString() + " 保存 OK : " + Path.GetFileName(editclocklist.FileName);
            else
                lbClockFile.Text = DateWeekTool.NowTimeString() + " 保存失败 : " + Path.GetFileName(editclocklist.FileName);
        }
        private void btnSaveAsClock_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            sfd.Filter = "报时列表文件|*.clock";
            string week = DateWeekTool.GetWeekString(DateTime.Now.Date);
            string basedir = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            string dayfn = basedir + week + ".clock";
            sfd.CheckFileExists = false;
            sfd.FileName = Path.GetFileName(dayfn);
            if (sfd.ShowDialog() != true)
                return;
            editclocklist.FileName = sfd.FileName;
            SaveEditClockFile();
        }
        private void btnPlayEditClock_Click(object sender, RoutedEventArgs e)
        {
            int preindex = dgEditClock.SelectedIndex;
            if (preindex < 0) return;
            PlayClock(editclocklist.Items[preindex]);
        }

        private void btnStopClock_Click(object sender, RoutedEventArgs e)
        {
            ClockPlayer.Stop();
        }
        private void btnPlayClock_Click(object sender, RoutedEventArgs e)
        {
            int preindex = dgClock.SelectedIndex;
            if (preindex < 0) return;
            PlayClock(clockPlan.Items[preindex]);
        }
        /// <summary>
        /// Resolves the file like PlayFile, ducks the music with the configured Amplify value, and
        /// plays on the separate clock player. The flag stays set until stop handling or the
        /// timeout in ShowPlayProcess clears it.
        /// </summary>
        private void PlayClock(ClockItem item)
        {
            string fn = item.FileName;
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            if (!File.Exists(fn))
                fn = AppDomain.CurrentDomain.BaseDirectory + fn;
            if (!File.Exists(fn))
                return;
            ClockPlayer.Stop();
            ClockPlayer.volFactor = (float)item.Volume / 100;
            if (mAudioPlayer != null)
                mAudioPlayer.Fade(setting.Amplify, 100);
            IsPlayingClock = true;
            ClockPlayer.PlayAudioFile(fn, 0, false, true);
            IsPlayingClock = true;
            lbHint.Text = DateWeekTool.NowTimeString() + fn + " : 正在报时";
        }

        private void LoadTodayVoicelist()
        {
            string todayvoicelist = getTodayList(DateTime.Now.Date, "voice", "VoiceList.voice");
            LoadVoiceFile(todayvoicelist);
        }

        /// <summary>
        /// Unregistered users keep only the first MaxRows prompts of today's voice list.
        /// </summary>
        private void LoadVoiceFile(string fn)
        {
            VoicePlaylist = VoiceList.Load(fn);
            if (!bReged)
                for (int i = VoicePlaylist.Items.Count - 1; i >= MaxRows; i--)
                {
                    VoicePlaylist.Items.RemoveAt(i);
                }
            VoicePlaylist.SetNumber();
            dgvoicelaylist.ItemsSource = null;
            dgvoicelaylist.ItemsSource = VoicePlaylist.Items;
            txtVoiceListFile.Text = "语音提示播放列表 : " + Path.GetFileName(VoicePlaylist.FileName);
        }
        /// <summary>
        /// A prompt fires only on the exact second of its Time, 0..86399, and the first used match
        /// wins.
        /// </summary>
        private int VoiceArrived(int jmsecond)
        {
            int second = jmsecond % 86400;
            for (int i = 0; i < VoicePlaylist.Items.Count; i++)
            {
                if (!VoicePlaylist.Items[i].Used) continue;
                int t1 = VoicePlaylist.Items[i].Time;
                if (t1 == second)
                    return i;
            }
            return -1;
        }
        private void btOpenVoicelist_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = false;
            openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            openFileDialog1.Filter = "语音提示播放列表文件|*.voice";
            openFileDialog1.FileName = "VoiceList.voice";
            openFileDialog1.CheckFileExists = false;
            if (openFileDialog1.ShowDialog() != true)
                return;
            LoadEditVoiceList(openFileDialog1.FileName);
        }

        private void LoadEditVoiceList(string fn)
        {
            VoiceEditlist = VoiceList.Load(fn);
            VoiceEditlist.SetNumber();
            dgvoicelist.ItemsSource = null;
            dgvoicelist.ItemsSource = VoiceEditlist.Items;
            lbEditVoiceFile.Text = "编辑语音提示播放列表文件 : " + Path.GetFileName(VoiceEditlist.FileName);
        }
        private void txtAddVoice_Click(object sender, RoutedEventArgs e)
        {
            VoiceItem item = new VoiceItem();
            item.Text = "";
            VoiceEditlist.Items.Add(item);
            VoiceEditlist.SetNumber();
            dgvoicelist.ItemsSource = null;
            dgvoicelist.ItemsSource = VoiceEditlist.Items;
            dgvoicelist.SelectedIndex = dgvoicelist.Items.Count - 1;
        }

        private void txtSaveVoice_Click(object sender, RoutedEventArgs e)
        {
            SaveVoiceList();
        }
        /// <summary>
        /// Sorts before saving, which reorders the editor grid; the grid is rebound to show the new
        /// order.
        /// </summary>
        private void SaveVoiceList()
        {
            VoiceEditlist.Sort();
            if (VoiceEditlist.Save())
                lbEditVoiceFile.Text = DateWeekTool.NowTimeString() + " 保存 OK : " + Path.GetFileName(VoiceEditlist.FileName);
            else
                lbEditVoiceFile.Text = DateWeekTool.NowTimeString() + " 保存失败 : " + Path.GetFileName(VoiceEditlist.FileName);
            dgvoicelist.ItemsSource = null;
            dgvoicelist.ItemsSource = VoiceEditlist.Items;
            dgvoicelist.SelectedIndex = dgvoicelist.Items.Count - 1;

        }

        private void txtDelVoice_Click(object sender, RoutedEventArgs e)
        {
            int preindex = dgvoicelist.SelectedIndex;
            VoiceItem item = dgvoicelist.SelectedItem as VoiceItem;
            if (item == null) return;
            VoiceEditlist.Items.Remove(item);
            VoiceEditlist.SetNumber();
            dgvoicelist.ItemsSource = null;
            dgvoicelist.ItemsSource = VoiceEditlist.Items;
            if (preindex < dgvoicelist.Items.Count)
                dgvoicelist.SelectedIndex = preindex;
            else
                dgvoicelist.SelectedIndex = dgvoicelist.Items.Count - 1;
        }

        private void txtSaveAsVoice_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            sfd.Filter = "语音提示播放列表文件|*.voice";
            string week = DateWeekTool.GetWeekString(DateTime.Now.Date);
            string basedir = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\";
            string dayfn = basedir + week + ".voice";
            sfd.CheckFileExists = false;
            sfd.FileName = Path.GetFileName(dayfn);
            if (sfd.ShowDialog() != true)
                return;
            VoiceEditlist.FileName = sfd.FileName;
            SaveVoiceList();
        }

        private void dgvoicelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgvoicelist.SelectedIndex < 0) return;
            sldVolVoice.Value = VoiceEditlist.Items[dgvoicelist.SelectedIndex].Volume;
            sldRateVoice.Value = VoiceEditlist.Items[dgvoicelist.SelectedIndex].Rate;
        }

        /// <summary>
        /// The voice sliders write into the selected editor row only.
        /// </summary>
        private void sldVolVoice_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (VoiceEditlist == null) return;
            if (dgvoicelist.SelectedIndex < 0) return;
            VoiceEditlist.Items[dgvoicelist.SelectedIndex].Volume = (int)sldVolVoice.Value;
        }

        private void sldRateVoice_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (VoiceEditlist == null) return;
            if (dgvoicelist.SelectedIndex < 0) return;
            VoiceEditlist.Items[dgvoicelist.SelectedIndex].Rate = (int)sldRateVoice.Value;
        }

        private void btnPlayVoice_Click(object sender, RoutedEventArgs e)
        {
            int preindex = dgvoicelaylist.SelectedIndex;
            if (preindex < 0) return;
            PlayVoice(VoicePlaylist.Items[preindex]);
        }
        /// <summary>
        /// Ducks music to 0.1 over 200 ms and speaks on the free player, the one not carrying
        /// music. The text repeats Count times joined by ". ": Count 3 gives "a. a. a"; Count 0 or
        /// 1 speaks it once. Empty text does nothing.
        /// </summary>
        private void PlayVoice(VoiceItem item)
        {
            string txt = item.Text;
            if (txt.Length == 0) return;
            if (mAudioPlayer != null)
                mAudioPlayer.fadeInOut.BeginFadeTo(200, 0.1f);
            voiceAudioPlayer = GetFreeAudioPlayer();
            voiceAudioPlayer.volFactorVoice = (float)item.Volume / 100;
            voiceAudioPlayer.mSpeechRate = item.Rate;
            setting.lastVoiceText = txt;
            for (int i = 1; i < item.Count; i++)
                txt += (". " + item.Text);
            if (voiceAudioPlayer.PlayText(txt, 0, true))
            {
                IsPlayingVoice = true;
                lbHint.Text = string.Format("正在播放语音 :({0}){1}", item.SN, item.Text);
            }
            else
            {
                IsPlayingVoice = false;
                lbHint.Text = "  播放语音失败!";
            }
        }

        /// <summary>
        /// Speaks remotely sent text at full volume with the configured rate, repeated voicecount
        /// times like PlayVoice. The text is stored in setting, which NotifySHMSOState reports.
        /// </summary>
        private void PlayText(string txt)
        {
            if (txt.Length == 0) return;
            setting.lastVoiceText = txt;
            if (mAudioPlayer != null)
                mAudioPlayer.fadeInOut.BeginFadeTo(200, 0.1f);
            voiceAudioPlayer = GetFreeAudioPlayer();
            voiceAudioPlayer.volFactorVoice = 1;
            voiceAudioPlayer.mSpeechRate = setting.voiceRate;

            string txt2 = txt;
            for (int i = 1; i < setting.voicecount; i++)
                txt2 += (". " + txt);
            if (voiceAudioPlayer.PlayText(txt2, 0, true))
            {
                IsPlayingVoice = true;
                this.lbHint.Text = string.Format("播放语音 :({0}){1}", "远程通知", txt2);
            }
            else
            {
                IsPlayingVoice = false;
                lbHint.Text = "  播放语音失败!";
            }
        }


        private void SetWorkEditVisible()
        {
            gridPara.IsEnabled = true;
            plPlay.IsEnabled = true;
            plFreeMusic.IsEnabled = true;
            plClock.IsEnabled = plFreeMusic.IsEnabled;
        }
        /// <summary>
        /// Shows the error strip on first use and replaces its text afterwards.
        /// </summary>
        private void ShowError(string txt)
        {
            if (plErr.Visibility == Visibility.Collapsed) plErr.Visibility = Visibility.Visible;
            plErr.Text = txt;
        }


        /// <summary>
        /// Finds the row under the mouse and starts a move drag. DoDragDrop blocks until the drop,
        /// which dgMusic_Drop handles.
        /// </summary>
        private void dgMusic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            prevRowIndex = GetDataGridItemCurrentRowIndex(e.GetPosition);

            if (prevRowIndex < 0) return;

            dgMusic.SelectedIndex = prevRowIndex;

            if (DragDrop.DoDragDrop(dgMusic, editMusics.Items[prevRowIndex], DragDropEffects.Move)
                != DragDropEffects.None)
            {
                dgMusic.SelectedItem = editMusics.Items[prevRowIndex];
            }
        }
        /// <summary>
        /// Hit-tests each realised row against the mouse position; the result is -1 when the
        /// containers are not generated or no row contains the point.
        /// </summary>
        private int GetDataGridItemCurrentRowIndex(GetDragDropPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < editMusics.Items.Count; i++)
            {
                DataGridRow itm = GetDataGridRowItem(i);
                if (IsTheMouseOnTargetRow(itm, pos))
                {
                    curIndex = i;
                    break;
                }
            }
            return curIndex;
        }
        private bool IsTheMouseOnTargetRow(Visual theTarget, GetDragDropPosition pos)
        {
            if (theTarget == null)
                return false;
            Rect posBounds = VisualTreeHelper.GetDescendantBounds(theTarget);
            Point theMousePos = pos((IInputElement)theTarget);
            return posBounds.Contains(theMousePos);
        }
        private DataGridRow GetDataGridRowItem(int index)
        {
            if (dgMusic.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return null;
            return dgMusic.ItemContainerGenerator.ContainerFromIndex(index)
                                                            as DataGridRow;
        }
        /// <summary>
        /// The moved row is inserted as a copy and the original removed, so Remove cannot hit the
        /// wrong entry. Moving row 1 to 3 inserts at 4 and removal shifts it to 3; moving 3 to 1
        /// inserts at 1 and the original at 4 is removed.
        /// </summary>
        private void dgMusic_Drop(object sender, DragEventArgs e)
        {
            if (prevRowIndex < 0) return;
            int currentIndex = GetDataGridItemCurrentRowIndex(e.GetPosition);
            if (currentIndex < 0) return;
            if (currentIndex == prevRowIndex) return;

            MusicItem curItem = editMusics.Items[prevRowIndex];
            MusicItem nextitem = new MusicItem();
            nextitem.Duration = curItem.Duration;
            nextitem.FileName = curItem.FileName;
            nextitem.Used = curItem.Used;
            nextitem.Volume = curItem.Volume;
            editMusics.Items.Insert(currentIndex > prevRowIndex ? currentIndex + 1 : currentIndex, nextitem);
            editMusics.Items.Remove(curItem);
            editMusics.SetNumber();
            dgMusic.ItemsSource = null;
            dgMusic.ItemsSource = editMusics.Items;
            dgMusic.SelectedIndex = currentIndex;
            dgMusic.Focus();
        }

        #region 收费验证
        /// <summary>
        /// Exact, case-sensitive membership test over an argument array.
        /// </summary>
        static bool ContainString(string[] ss, string sub)
        {
            foreach (string s in ss)
            {
                if (s == sub) return true;
            }
            return false;
        }

        /// <summary>
        /// Win32 WinExec, used by DeleteSelf to launch a batch file hidden (show mode 0).
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern UInt32 WinExec(string lpCmdLine, UInt32 uCmdShow);
        #endregion

        /// <summary>
        /// Writes a batch file that keeps deleting the executable until it is gone, then deletes
        /// itself through %0, and starts it hidden.
        /// </summary>
        private void DeleteSelf()
        {
            string cmdfile = AppDomain.CurrentDomain.BaseDirectory + "tmp.bat";
            using (StreamWriter sw = new StreamWriter(cmdfile, false, Encoding.Default))
            {
                sw.Write(String.Format(":del\r\n del \"{0}\"\r\nif exist \"{0}\" goto del\r\ndel %0\r\n", GetType().Assembly.Location));
            }
            WinExec(cmdfile, 0);
        }


        /// <summary>
        /// Stored totals are read minus one because ShowTime increments at once. Today's minutes
        /// are restored only when the stored date is today; otherwise they start at -1 and become
        /// 0.
        /// </summary>
        public void StartCounter()
        {
            ServerRunMinutes = GetRunTime() - 1;
            string todaystr = DateTime.Now.ToShortDateString();
            string minstr = GetRunDate();
            if (minstr == todaystr)
                ToadyRunMinutes = GetTodayRunTime() - 1;
            else
                ToadyRunMinutes = -1;
            tmcount.Interval = new TimeSpan(0, 0, 0, 60, 0);
            tmcount.Tick += new EventHandler(tmCount_Tick);
            tmcount.IsEnabled = true;
            ShowTime();
        }

        void tmCount_Tick(object sender, EventArgs e)
        {
            CheckOnce();
        }
        /// <summary>
        /// Total minutes are shown as days and hours: 1505 gives 1 day 01:05. The stored date is
        /// compared before WriteTodayDate updates it, so the first call after a date change resets
        /// today's minutes and track count.
        /// </summary>
        private void ShowTime()
        {
            RunMinutes++;
            ServerRunMinutes++;
            ToadyRunMinutes++;

            this.lbRunTime.Text = String.Format("{0} 天 {1:00}:{2:00}", ServerRunMinutes / 60 / 24, ServerRunMinutes / 60 % 24, ServerRunMinutes % 60);
            this.lbTodayRunTime.Text = String.Format("{0:00}:{1:00}", ToadyRunMinutes / 60, ToadyRunMinutes % 60);
            this.lbMinutes.Text = String.Format("{0:00}:{1:00}", RunMinutes / 60, RunMinutes % 60);
            WriteRunTime(ServerRunMinutes);
            WriteTodayRunTime(ToadyRunMinutes);
            string todaystr = DateTime.Now.ToShortDateString();
            string minstr = GetRunDate();
            if (minstr != todaystr)
            {
                ToadyRunMinutes = 0;
                todayMusics = 0;
                setting.todayMusics = todayMusics;
                lbMusicCounts.Text = todayMusics.ToString();
                lbTodayRunTime.Text = String.Format("{0:00}:{1:00}", ToadyRunMinutes / 60, ToadyRunMinutes % 60);
            }
            WriteTodayDate();
        }

        /// <summary>
        /// Counts a minute and applies the licence rules. A modified executable is ended, after its
        /// first minute, once total run time reaches 600 minutes or the session passes 30.
        /// </summary>
        private void CheckOnce()
        {
            ShowTime();
            CheckLegalTimes();
            if (bModified && RunMinutes > 1)
            {
                if (ServerRunMinutes >= modifyTime)
                {
                    AppOver();
                }
                if (RunMinutes > 30)
                    AppOver();
            }
        }

        /// <summary>
        /// Unregistered: at 599 minutes today a notice appears, and from 600 the day's track count
        /// is pushed to the limit. Registered: the code is recomputed each minute and bReged
        /// follows the result. Restoring the original executable clears bModified.
        /// </summary>
        private void CheckLegalTimes()
        {
            if (!bReged)
            {
                if (ToadyRunMinutes == (OneDayCanRunMinutes - 1))
                {
                    lbmodify.Text = String.Format("共运行 {0:00}:{1:00}, 满意请购买应阁智能背景音乐系统!", ToadyRunMinutes / 60, ToadyRunMinutes % 60);
                }
                if (ToadyRunMinutes >= OneDayCanRunMinutes)
                    todayMusics = maxMusics;
            }
            else
            {

                sRegCode = MakeRegCode(sInfo, config.sEmail, config.sName);
                bReged = (sRegCode == config.sRegCode);
            }
            if (bModified)
            {
                string mdentity = MD5Hash.GetMD5HashFromFile(GetType().Assembly.Location);
                this.bModified = (mdentity != configreg.nID);
            }
        }
        /// <summary>
        /// MD5 over the UTF-16 bytes of hardware info, email, name and product name. Each of the 16
        /// hash bytes is XORed with its index and written as two lowercase hex digits, giving 32
        /// characters; byte 0x00 at index 3 becomes "03".
        /// </summary>
        private string MakeRegCode(string sInfo, string sEmail, string sName)
        {
            string result = "";
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] Buffer = md5.ComputeHash(System.Text.Encoding.Unicode.GetBytes(sInfo + sEmail + sName + GetProductName()));
            for (byte offset = 0; offset < Buffer.Length; offset++)
            {
                byte mybyte = (byte)(Buffer[offset] ^ offset);
                String hex = mybyte.ToString("x2");
                result += hex;
            }
            return result;

        }


        /// <summary>
        /// The counters share one HKCU key and are stored XORed with 1966. A missing value reads as
        /// the default 1966, which XORs to 0.
        /// </summary>
        private int GetRunTime()
        {
            return GetMinutes("mserver", 1966);
        }

        private int GetTodayRunTime()
        {
            return GetMinutes("runtime", 1966);
        }

        private int GetRegedRunTime()
        {
            return GetMinutes("runregtime", 1966);
        }
        private string GetRunDate()
        {
            return GetRegString("yymmdd");
        }



        private void WriteTodayDate()
        {
            string todaystr = DateTime.Now.ToShortDateString();
            WriteRegString("yymmdd", todaystr);
        }
        private void WriteTodayRunTime(int minutes)
        {
            WriteMinutes(minutes, "runtime", 1966);
        }

        private void WriteRunTime(int minutes)
        {
            WriteMinutes(minutes, "mserver", 1966);
        }
        private void WriteRegedRunTime(int minutes)
        {
            WriteMinutes(minutes, "runregtime", 1966);
        }


        /// <summary>
        /// CreateSubKey opens the key, creating it if absent, so reading never fails on a missing
        /// key; a null key yields -1.
        /// </summary>
        private int GetMinutes(string name, int mima)
        {

            Microsoft.Win32.RegistryKey hkml = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = hkml.CreateSubKey("SoftWare\\Lornenia\\SmartHomePlayer", RegistryKeyPermissionCheck.ReadSubTree);
            if (software == null) return -1;
            int result = (int)software.GetValue(name, mima);
            software.Close();
            hkml.Close();
            return result ^ mima;
        }
        /// <summary>
        /// Builds an access list granting the current user read, write, delete and permission
        /// changes on the key and its subkeys. Windows applies it only when CreateSubKey creates
        /// the key. The minutes are stored XORed with the given number.
        /// </summary>
        private void WriteMinutes(int minutes, string name, int mima)
        {
            string userName = Environment.UserDomainName + "\\" + Environment.UserName;
            RegistrySecurity rs = new RegistrySecurity();
            RegistryAccessRule rule = new RegistryAccessRule(userName,
                            RegistryRights.ReadKey | RegistryRights.WriteKey | RegistryRights.Delete, InheritanceFlags.ContainerInherit,
                            PropagationFlags.None, AccessControlType.Allow);
            rs.AddAccessRule(rule);
            rule = new RegistryAccessRule(userName,
                              RegistryRights.ChangePermissions,
                              InheritanceFlags.ContainerInherit,
                              PropagationFlags.NoPropagateInherit | PropagationFlags.InheritOnly,
                              AccessControlType.Allow);
            rs.AddAccessRule(rule);


            Microsoft.Win32.RegistryKey hkml = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = hkml.CreateSubKey("SoftWare\\Lornenia\\SmartHomePlayer", RegistryKeyPermissionCheck.ReadWriteSubTree, rs);
            if (software == null) return;
            software.SetValue(name, minutes ^ mima);
            software.Close();
            hkml.Close();
        }


        /// <summary>
        /// Returns null when the value has never been written, so the first ShowTime comparison
        /// with today's date always resets today's counters.
        /// </summary>
        private string GetRegString(string name)
        {

            Microsoft.Win32.RegistryKey hkml = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = hkml.CreateSubKey("SoftWare\\Lornenia\\SmartHomePlayer", RegistryKeyPermissionCheck.ReadSubTree);
            if (software == null) return null;
            string result = (string)software.GetValue(name);
            software.Close();
            hkml.Close();
            return result;
        }
        private void WriteRegString(string name, string str)
        {
            string userName = Environment.UserDomainName + "\\" + Environment.UserName;
            RegistrySecurity rs = new RegistrySecurity();
            RegistryAccessRule rule = new RegistryAccessRule(userName,
                            RegistryRights.ReadKey | RegistryRights.WriteKey | RegistryRights.Delete, InheritanceFlags.ContainerInherit,
                            PropagationFlags.None, AccessControlType.Allow);
            rs.AddAccessRule(rule);
            rule = new RegistryAccessRule(userName,
                              RegistryRights.ChangePermissions,
                              InheritanceFlags.ContainerInherit,
                              PropagationFlags.NoPropagateInherit | PropagationFlags.InheritOnly,
                              AccessControlType.Allow);
            rs.AddAccessRule(rule);


            Microsoft.Win32.RegistryKey hkml = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = hkml.CreateSubKey("SoftWare\\Lornenia\\SmartHomePlayer", RegistryKeyPermissionCheck.ReadWriteSubTree, rs);
            if (software == null) return;
            software.SetValue(name, (string)str);
            software.Close();
            hkml.Close();
        }

        /// <summary>
        /// Email and name must both be filled. Only a code equal to MakeRegCode of the hardware
        /// info, email and name is saved; it then locks the fields.
        /// </summary>
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            if (txtEmail.Text == "" || txtName.Text == "") return;
            sRegCode = MakeRegCode(sInfo, txtEmail.Text, txtName.Text);
            if (txtRegCode.Text == sRegCode)
            {
                config.sEmail = txtEmail.Text;
                config.sName = txtName.Text;
                config.sRegCode = sRegCode;
                config.Save();
                bReged = true;
                btnSure.IsEnabled = false;
                txtRegCode.IsReadOnly = bReged;
                txtEmail.IsReadOnly = bReged;
                txtName.IsReadOnly = bReged;
                this.lbReg.Text = "已注册";
            }
            else
            {
                this.lbReg.Text = "未注册";
            }
        }
        /// <summary>
        /// Runs at start-up with the stored details; a match disables the registration inputs.
        /// </summary>
        private void CheckReg()
        {
            sRegCode = MakeRegCode(sInfo, config.sEmail, config.sName);
            bReged = sRegCode == config.sRegCode;
            btnSure.IsEnabled = !bReged;
            txtRegCode.IsReadOnly = bReged;
            txtEmail.IsReadOnly = bReged;
            txtName.IsReadOnly = bReged;
            if (bReged) this.lbReg.Text = "已注册";
        }

        /// <summary>
        /// Writes the registration details to a file and sends them asynchronously over SMTP on
        /// port 25 with SSL. The catch only sees errors raised while starting the send;
        /// client_SendCompleted shows its message for every outcome.
        /// </summary>
        private void btnSendInfo2_Click(object sender, RoutedEventArgs e)
        {
            string sb = "Registration Info\r\nThe bellow information will be sended to author's email:author@mail.example";
            emailfile = AppDomain.CurrentDomain.BaseDirectory + "Registration.txt";
            sb += "\r\nRegistration software: " + GetProductName();
            sb += "\r\nMy Eamil: " + txtEmail.Text;
            sb += "\r\nMy name: " + txtName.Text;
            sb += "\r\nHardware Information: ";
            sb += "\r\n" + sInfo;
            sb += "\r\n      " + DateTime.Now.ToShortDateString();
            File.WriteAllText(emailfile, sb);
            System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
            message.To.Add("author@mail.example");
            message.To.Add("support@mail.example");
            message.From = new System.Net.Mail.MailAddress("sender@mail.example", "Registration Info", System.Text.Encoding.UTF8);
            message.Subject = "Registration Info from user";
            message.SubjectEncoding = System.Text.Encoding.UTF8;
            message.Body = sb;
            message.BodyEncoding = System.Text.Encoding.UTF8;
            message.IsBodyHtml = false;
            message.Priority = System.Net.Mail.MailPriority.High;
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
            client.Credentials = new System.Net.NetworkCredential("sender@mail.example", "<SMTP_PASSWORD>");
            client.Port = 25;
            client.Host = emailsmpt;
            client.EnableSsl = true;
            object userState = message;
            try
            {
                client.SendCompleted += new System.Net.Mail.SendCompletedEventHandler(client_SendCompleted);
                client.SendAsync(message, userState);
            }
            catch
            {

                System.Windows.MessageBox.Show("sending failed, you can send eamil manully,the Attachment file is <Registration.txt> in the application directory.", "Send information Error");
                btnSendInfo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Writes the registration details in Chinese to a text file and opens it with its
        /// associated program for the user to send.
        /// </summary>
        private void btnSendInfo_Click(object sender, RoutedEventArgs e)
        {
            string sb = "注册信息\r\n";
            emailfile = AppDomain.CurrentDomain.BaseDirectory + "\\注册信息.txt";
            sb += "\r\n如需购买软件注册，请把下面的注册用信息发给开发者";
            sb += "\r\n注册软件：" + GetProductName();
            sb += "\r\n我的电邮：" + txtEmail.Text;
            sb += "\r\n我的姓名：" + txtName.Text;
            sb += "\r\n硬件信息：";
            sb += "\r\n" + sInfo;
            sb += "\r\n\r\n注册码：购买后发送给您。并请妥善保管，忘记需重新购买";
            sb += "\r\n\r\n" + DateTime.Now.ToShortDateString();
            File.WriteAllText(emailfile, sb);
            Process.Start(emailfile);
        }

        /// <summary>
        /// Re-enables both send buttons and opens the written file.
        /// </summary>
        private void client_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            btnSendEmail.IsEnabled = true;
            btnSendInfo.IsEnabled = true;
            System.Windows.MessageBox.Show("  信息申请发送完成。如果付款购买，付款后会发送注册码给您。谢谢惠顾\r\n\r\n如果发送失败或确认要购买，请手动把文件“注册信息.txt”发给开发者。", "注册信息发送");
            if (File.Exists(emailfile)) Process.Start(emailfile);

        }

        /// <summary>
        /// Fills the code box from the hardware text box instead of sInfo, so a code can be
        /// produced for another machine's details.
        /// </summary>
        private void btnMakeRegCode_Click(object sender, RoutedEventArgs e)
        {
            txtRegCode.Text = MakeRegCode(txtInfo.Text, txtEmail.Text, txtName.Text);
        }
        /// <summary>
        /// Builds a confirmation text with the entered email, name and code, saves it to a file and
        /// mails it to the entered address. The file is attached, plus the given program archive
        /// when it exists.
        /// </summary>
        private void SendOKEmail(string sSoftname, string sCodeFilename, String sSoftApp)
        {
            //email body
            string sb = "尊敬的客户，您好。";
            sb += "\r\n  感谢您购买正版软件：" + sSoftname;
            sb += "\r\n您的《" + sSoftname + "》的注册信息是：";
            sb += "\r\n  您的电子邮箱：" + txtEmail.Text;
            sb += "\r\n  您的尊姓大名：" + txtName.Text;
            sb += "\r\n  本软件注册码：" + txtRegCode.Text;
            sb += "\r\n本注册码只能在您发送注册信息的电脑上使用，硬件变动将导致注册码失效。";
            sb += "\r\n  再次感谢您对应阁软件的支持。";
            sb += "\r\n应阁软件";

            sb += "\r\n      " + DateTime.Now.ToShortDateString();
            sb += "\r\n\r\n 备注:您可下载保存附件，以便将来重装系统时查看注册信息";
            //创建文件
            using (System.IO.StreamWriter file = File.CreateText(sCodeFilename))
            {
                file.Write(sb);
                file.Close();
                file.Dispose();
            }
            //发送邮件
            System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
            message.To.Add(txtEmail.Text);
            message.From = new System.Net.Mail.MailAddress("sender@mail.example", "应阁软件", System.Text.Encoding.UTF8);
            message.Subject = "应阁软件给正版客户的注册码,请记录注意保存!";
            message.SubjectEncoding = System.Text.Encoding.UTF8;
            message.Body = sb;
            message.BodyEncoding = System.Text.Encoding.UTF8;
            message.IsBodyHtml = false;
            message.Priority = System.Net.Mail.MailPriority.High;

            //添加附件，附加注册码信息文本
            System.Net.Mail.Attachment data = new System.Net.Mail.Attachment(sCodeFilename);
            message.Attachments.Add(data);
            //再加上软件本身
            if (File.Exists(sSoftApp))
            {
                data = new System.Net.Mail.Attachment(sSoftApp);
                message.Attachments.Add(data);
            }


            //发送邮件
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
            client.Credentials = new System.Net.NetworkCredential("sender@mail.example", "<SMTP_PASSWORD>");
            client.Port = 25;
            client.Host = emailsmpt;
            client.EnableSsl = true;
            object userState = message;
            try
            {
                client.SendCompleted += new System.Net.Mail.SendCompletedEventHandler(client_SendCompleted);
                client.SendAsync(message, userState);
            }
            catch (System.Net.Mail.SmtpException ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "信息发送出错");
                btnSendInfo.IsEnabled = true;
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            btnSendEmail.IsEnabled = false;
            SendOKEmail(GetProductName(), AppDomain.CurrentDomain.BaseDirectory + "SmartHome MusicPlayer.txt", AppDomain.CurrentDomain.BaseDirectory + "GartaTia.zip");
        }

        /// <summary>
        /// One flag shows or hides the send-code, make-code, hardware-text and close controls
        /// together.
        /// </summary>
        private void ShowOther(bool bshow)
        {
            this.btnSendEmail.Visibility = bshow ? Visibility.Visible : Visibility.Collapsed;
            this.btnMakeRegCode.Visibility = this.btnSendEmail.Visibility;
            this.txtInfo.Visibility = this.btnSendEmail.Visibility;
            this.btnClose.Visibility = this.btnSendEmail.Visibility;
        }
        /// <summary>
        /// sInfo is built here from the same three hardware strings the labels show, so it must run
        /// before CheckReg and every MakeRegCode call.
        /// </summary>
        private void ShowRegInfo()
        {
            this.lbAbout.Text = sAbout;
            this.txtCPU.Text = "CPU: " + systeminfo.CPUinfo;
            this.txtBoard.Text = "主板: " + systeminfo.BoardBIOSInfo;
            this.txtDisk.Text = "硬盘: " + systeminfo.DiskDriveInfo;
            this.lbProduct.Text = GetProductName() + " V" + GetProductVersion();
            this.sInfo = systeminfo.CPUinfo + systeminfo.BoardBIOSInfo + systeminfo.DiskDriveInfo;
            this.txtInfo.Text = sInfo;
            txtEmail.Text = config.sEmail;
            txtName.Text = config.sName;
            txtRegCode.Text = config.sRegCode;
            CheckReg();
        }


        /// <summary>
        /// Only while left Ctrl, Alt and Shift are held do the listed letters accumulate. Any other
        /// key, including a modifier pressed last, empties the buffer, as does any key without all
        /// three held.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (e.Key == Key.I) sinput += "I";
                else if (e.Key == Key.O) sinput += "O";
                else if (e.Key == Key.T) sinput += "T";
                else if (e.Key == Key.M) sinput += "M";
                else if (e.Key == Key.U) sinput += "U";
                else if (e.Key == Key.S) sinput += "S";
                else if (e.Key == Key.C) sinput += "C";
                else if (e.Key == Key.P) sinput += "P";
                else if (e.Key == Key.L) sinput += "L";
                else if (e.Key == Key.A) sinput += "A";
                else if (e.Key == Key.Y) sinput += "Y";
                else if (e.Key == Key.E) sinput += "E";
                else if (e.Key == Key.R) sinput += "R";
                else sinput = "";
                if (sinput == spw)
                {
                    ShowOther(true);
                    txtRegCode.Text = MakeRegCode(sInfo, txtEmail.Text, txtName.Text);
                    sinput = "";
                }
            }
            else
                sinput = "";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ShowOther(false);
        }



        private void btnReLoadAllList_Click(object sender, RoutedEventArgs e)
        {
            LoadAllPlaylist();
        }

        /// <summary>
        /// Busy-waits for the given milliseconds while letting the dispatcher run queued work, so
        /// UI updates and network sends proceed during the wait.
        /// </summary>
        public void Delayms(int ms)
        {
            long tc = Environment.TickCount;
            while (Environment.TickCount - tc < ms)
            {
                DoEvent();
                System.Threading.Thread.Sleep(2);
            }

        }

        /// <summary>
        /// Pushes a nested dispatcher frame that ends once a Background-priority callback runs, so
        /// all higher-priority queued work is processed first.
        /// </summary>
        public void DoEvent()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }
        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }




        /// <summary>
        /// Skips adapters with no address, addresses under 7 characters, ones starting "000000" and
        /// names containing "vmware". Registry data then classifies each adapter. PCI adapters
        /// return if wired and bwificard is false, or wireless and bwificard is true. A non-PCI
        /// adapter with MediaSubType 2 or a wireless type returns whatever the flag. Otherwise the
        /// result is empty.
        /// </summary>
        public string GetWIFINetAdapterInfo(bool bwificard = true)
        {
            NetworkInterface[] adapter = NetworkInterface.GetAllNetworkInterfaces(); //PHYSICAL ADDRESS 物理地址
            if (adapter != null)
            {
               
                foreach (NetworkInterface s in adapter)
                {
                    string wlzs = "未知网卡";
                    IPInterfaceProperties ip = s.GetIPProperties();
                    PhysicalAddress pa = s.GetPhysicalAddress();
                    if (pa == null)
                    {
                        continue;
                    }
                    string mac = pa.ToString();
                    if (mac.Length < 7)
                    {
                        continue;
                    }
                    if (mac.Substring(0, 6) == "000000")
                    {
                        continue;
                    }
                    if (s.Name.ToLower().IndexOf("vmware") > -1)
                    {
                        continue;
                    }
                    string key = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + s.Id + "\\Connection";
                    using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
                    if (rk != null)
                    {
                        string PnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                        int MediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));
                        if (PnpInstanceID.Length > 3 &&
                        PnpInstanceID.Substring(0, 3) == "PCI")
                            if (s.NetworkInterfaceType.ToString().ToLower().IndexOf("wireless") == -1)
                            {
                                wlzs = "物理网卡";

                                if (!bwificard)
                                    return s.GetPhysicalAddress().ToString();
                            }
                            else
                            {
                                wlzs = "无线网卡";
                                if (bwificard)
                                    return s.GetPhysicalAddress().ToString();
                            }

                        else if (MediaSubType == 1 || MediaSubType == 0)
                            wlzs = "虚拟网卡";
                        else if (MediaSubType == 2 || s.NetworkInterfaceType.ToString().ToLower().IndexOf("wireless") > -1)
                        {
                            wlzs = "无线网卡";
                            return s.GetPhysicalAddress().ToString();
                        }
                        else if (MediaSubType == 7)
                            wlzs = "蓝牙";

                    }
                }
            }

            return "";

        }

        /// <summary>
        /// Rescans access points and returns the connected one's BSSID.
        /// </summary>
        private string GetCurrentAPAddress()
        {
            if (aps != null) aps.Apssids.Clear(); else aps = new WifiAps();
            aps.ScanAP();
            WifiAp currentWifap = aps.GetCurrentConnection();
            return currentWifap.BSSIDMac;
        }


        /// <summary>
        /// The log boxes are emptied once past 2000 characters so appended protocol traffic cannot
        /// grow without bound; a double-click also clears them.
        /// </summary>
        private void txtIPC_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtIPC.Text.Length > 2000)
                txtIPC.Text = "";
        }

        private void txtIPC_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtIPC.Text = "";
        }

        private void txtIPC2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtIPC2.Text.Length > 2000)
                txtIPC2.Text = "";
        }

        private void txtIPC2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtIPC2.Text = "";
        }
        private void btnStopVoice_Click(object sender, RoutedEventArgs e)
        {

        }

        private void txthour_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (dgvoicelist.SelectedIndex < 0) return;
            VoiceItem item = VoiceEditlist.Items[dgvoicelist.SelectedIndex];
        }

        /// <summary>
        /// Keeps the channel description in setting and the device description in step as the user
        /// types; the window title is built from setting at start-up.
        /// </summary>
        private void tbChanellDes_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (setting != null)
                setting.ChanellDes = tbChanellDes.Text;
            if (iotSubDeviceSystem != null)
                iotSubDeviceSystem.description = tbChanellDes.Text;
        }

        private void LoadMusicLast()
        {
            musiclast = new MusicLast(MusicLastFile);
        }

        /// <summary>
        /// Rebuilds the editor clock list for the male voice, measures the new files, and reloads
        /// today's plan so the running signals switch voice too. btnFemale_Click does the same for
        /// the female voice.
        /// </summary>
        private void btnMale_Click(object sender, RoutedEventArgs e)
        {
            setting.female = false;
            editclocklist.Items.Clear();
            editclocklist.LegalSects(false);
            editclocklist.SetNumber();
            CalTime();
            dgEditClock.ItemsSource = null;
            dgEditClock.ItemsSource = editclocklist.Items;
            lbClockFile.Text = "编辑报时列表文件 : " + Path.GetFileName(editclocklist.FileName);
            LoadTodayClockList();
        }

        private void btnFemale_Click(object sender, RoutedEventArgs e)
        {
            setting.female = true;
            editclocklist.Items.Clear();
            editclocklist.LegalSects(true);
            editclocklist.SetNumber();
            CalTime();
            dgEditClock.ItemsSource = null;
            dgEditClock.ItemsSource = editclocklist.Items;
            lbClockFile.Text = "编辑报时列表文件 : " + Path.GetFileName(editclocklist.FileName);
            LoadTodayClockList();

        }

        /// <summary>
        /// Toggles spoken track hints and reports the changed DO state, where the hint is the
        /// second digit.
        /// </summary>
        private void chkPlayHint_Click(object sender, RoutedEventArgs e)
        {
            if (setting == null) return;
            setting.bPlayHint = chkPlayHint.IsChecked == true;
            chkSpeakTime.IsEnabled = setting.bPlayHint;
            NotifySHMDOState();
        }

        /// <summary>
        /// Builds a list from the folder's top-level .mp3 files only, replacing the editor list,
        /// and saves it at once under PlayList. GetFileNameWithoutExtension drops text after a dot
        /// in the folder name, so "Jazz.Old" gives "Jazz.music".
        /// </summary>
        private void btnMakePlayListAsDir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "选择存放音乐文件的文件夹\r\n\r\n按文件夹的名字生成一个播放列表名。登记该目录下的所有MP3音频文件。";
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string foldername = dlg.SelectedPath;
                string[] files = Directory.GetFiles(foldername, "*.mp3");
                if (files.Length == 0) return;
                string fn = AppDomain.CurrentDomain.BaseDirectory + "PlayList\\" + Path.GetFileNameWithoutExtension(foldername) + ".music";
                editMusics.Items.Clear();
                editMusics.FileName = fn;

                foreach (string fn2 in files)
                {
                    MusicItem item = new MusicItem();
                    item.FileName = fn2;
                    item.Duration = CalculateDuration(item.FileName);
                    if (item.Duration == 0)
                    {
                        continue;
                    }
                    item.Volume = setting.musicVol;
                    item.Used = true;
                    editMusics.Items.Add(item);
                }

                editMusics.SetNumber();
                dgMusic.ItemsSource = null;
                dgMusic.ItemsSource = editMusics.Items;
                dgMusic.SelectedIndex = dgMusic.Items.Count - 1;
                editMusics.Save();
                lbEditMusicFile.Text = Path.GetFileName(editMusics.FileName);
            }

        }

        /// <summary>
        /// An existing device file is read, then its ids and descriptions are overwritten from
        /// setting. Otherwise a default description is built and saved. Window_Loaded calls this
        /// before setting.ChanellDes sets the title.
        /// </summary>
        private void LoadiotSubDeviceSystemInfo()
        {
            iotSubDeviceSystem.Devices.Clear();
            DeviceFileName = AppDomain.CurrentDomain.BaseDirectory + "\\RmtMusicPlayer.Dev";
            if (File.Exists(DeviceFileName))
            {

                iotSubDeviceSystem.ReadFromFile(DeviceFileName);
                iotSubDeviceSystem.DSID = setting.DSID;
                iotSubDeviceSystem.SSID = setting.SSID;
                iotSubDeviceSystem.description = string.Format("语音音乐播放器{0}号", setting.SSID);
                iotSubDeviceSystem.parentdescription = setting.Description;

            }
            else
            {
                InitDeviceInfo();
                iotSubDeviceSystem.SaveToFile(DeviceFileName);

            }
        }
        /// <summary>
        /// Describes one device, DID 0, with 4 DO switches, 3 AO inputs, 3 AI readings, 2 SO text
        /// inputs and 3 SI text outputs. Their SDID indices are the numbers ProcessSHMNotify and
        /// the Notify methods switch on, so order matters.
        /// </summary>
        private void InitDeviceInfo()
        {
            iotSubDeviceSystem.Devices.Clear();
            iotSubDeviceSystem.DSID = setting.DSID;
            iotSubDeviceSystem.SSID = setting.SSID;
            iotSubDeviceSystem.description = string.Format("语音音乐播放器子设备系统{0}号", setting.SSID);
            iotSubDeviceSystem.parentdescription = setting.Description;

            DeviceInfo di = new DeviceInfo();
            di.DID = 0;
            di.SSID = setting.SSID;
            di.description = string.Format("语音音乐播放器", "");
            di.IEEEOrMacAddress = padMacAddress;

            iotSubDeviceSystem.Devices.Add(di);
            di.DODevices.Clear();
            string[] sdes = new string[]{"启动或停止音乐播放","语音提示播放音乐歌名","增加音量","减少音量"};
            string[] ops = new string[] { "点击 DO 切换", "点击 DO 切换","点击DO增加音量","点击DO减少音量"};           
            for (int i = 0; i < sdes.Length; i++)
            {
                DeviceDescription dt_DO = new DeviceDescription();
                dt_DO.deviceType = DeviceType.DO;
                dt_DO.SDID = (ushort)i;
                dt_DO.doType = DOType.SW;
                dt_DO.description = sdes[i];
                dt_DO.unit = "";
                dt_DO.operation = ops[i];
                di.DODevices.Add(dt_DO);
            }
            

            di.DIDevices.Clear();
            di.AODevices.Clear();
            string[] saos = new string[] { "播放音乐", "播放音量","设置声卡"};
            string[] sops = new string[] {"输入:音乐列表编号[,数量,音量]","输入:播放音量(0--100)","输入:声卡序号(1--N)"};
                 
            for (int i = 0; i < saos.Length; i++)
            {
                DeviceDescription dt_AO = new DeviceDescription();
                dt_AO.deviceType = DeviceType.AO;
                dt_AO.SDID = (ushort)i;
                dt_AO.description = saos[i];
                dt_AO.operation =sops[i];
                dt_AO.unit = "";
                dt_AO.dotPlace = 0;
                // Only the volume output, SDID 1, gets a 0..100 range.
                if (i == 1)
                {
                    dt_AO.Min = 0;
                    dt_AO.Max = 100;
                }
                di.AODevices.Add(dt_AO);
            }           
            
            di.AIDevices.Clear();
            string[] saddies = new string[]{"地理位置的经度","地理位置的纬度","地理位置的海拔高度"};
            string[] saiops = new string[]{"设备提供","设备提供",""};        
            for (int i = 0; i < saddies.Length; i++)
            {
                DeviceDescription dt_AI = new DeviceDescription();
                dt_AI.deviceType = DeviceType.AI;
                dt_AI.SDID = (ushort)i;
                dt_AI.description = saddies[i];
                dt_AI.operation = saiops[i];
                dt_AI.dotPlace = 6;
                // Coordinates are reported with 6 decimals in degrees, altitude in metres.
                if(i<2) dt_AI.unit = "º"; else dt_AI.unit = "米";
                di.AIDevices.Add(dt_AI);
            }            

            di.SODevices.Clear();
            string[] ssdies = new string[] { "播放语音", "加载不同风格播放列表" };
            string[] ssops = new string[] { "输入:语音朗读文本(<128 字符)", "输入:音乐列表名称[,数量,音量,任务]" };
       
            for (int i = 0; i < ssdies.Length;i++)
			{
                DeviceDescription dt_SO = new DeviceDescription();
                dt_SO.deviceType = DeviceType.SO;
                dt_SO.SDID = (ushort)i;
                dt_SO.description = ssdies[i];
                dt_SO.operation =ssops[i];
                dt_SO.streamType = StreamType.TEXT;
                dt_SO.unit = "";
                di.SODevices.Add(dt_SO);                
			}

            di.SIDevices.Clear();
            string[] sdies = new string[] {  "显示音乐播放列表内容","显示不同风格的播放列表名" ,"显示声卡驱动名称列表"};
            string[] siops = new string[] {"", "", "" ,""};       
            for (int i = 0; i < sdies.Length; i++)
			{
                DeviceDescription dt_SI = new DeviceDescription();
                dt_SI.deviceType = DeviceType.SI;
                dt_SI.SDID = (ushort)i;
                dt_SI.description = sdies[i];
                dt_SI.operation = siops[i];
                dt_SI.streamType = StreamType.TEXT;
                dt_SI.unit = "";
                di.SIDevices.Add(dt_SI);
			}            
        }


        private void btnConnectSHM_Click(object sender, RoutedEventArgs e)
        {            
            TryConnection();  
        }
   
        /// <summary>
        /// IPAddress.Parse and the client constructor throw on bad input, and the catch restores
        /// the button caption. Handlers attach before Connect so the connected event cannot be
        /// missed.
        /// </summary>
        private bool MakeConnection(string sIP, string Port)
        {
            try
            {
                System.Net.IPAddress Rip = System.Net.IPAddress.Parse(sIP);
                tcpClient = new MyTcpClient(new System.Net.IPAddress[] { Rip}, int.Parse(Port), (System.Net.IPEndPoint)null, flag, Encoding.UTF8, true);
                tcpClient.tcpClient.ReceiveBufferSize = this.MaxBufferSize;
                tcpClient.tcpClient.SendBufferSize = this.MaxBufferSize;
                 
            }
            catch
            {
                lbTCPState.Text = "连接服务器失败！";
                btnConnectSHM.Content = "开始连接";
                return false;
            }

            tcpClient.OnTcpServerConnected += tcpClient_ServerConnected;
            tcpClient.OnTcpDatagramReceived += tcpClient_DatagramReceived;
            tcpClient.OnTcpServerDisconnected += tcpClient_ServerDisconnected;
            tcpClient.OnServerExceptionOccurred += tcpClient_OnServerExceptionOccurred;
            tcpClient.Connect();
            return true;
        }


        /// <summary>
        /// Resets the button caption to "开始连接", the state TryConnection checks, and closes the
        /// client.
        /// </summary>
        void ShowMessage(String msg)
        {
            lbTCPState.Text = msg;
            btnConnectSHM.IsEnabled = true;
            btnConnectSHM.Content = "开始连接"; 
            if(tcpClient!=null) tcpClient.Close();
        }
        /// <summary>
        /// TCP events arrive off the UI thread. Invoke moves them onto it, and any exception there
        /// is swallowed.
        /// </summary>
        void tcpClient_OnServerExceptionOccurred(TcpServerExceptionOccurredEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke (new OnShowMessage(ShowMessage), "连接服务器失败，请检查网络连接参数、防火墙设置、智能监控服务器是否启动");
            }
            catch
            { }
        }

        void tcpClient_ServerDisconnected(TcpServerDisconnectedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(new OnShowMessage(ShowMessage), "[服务器断开了，请重新连接]");
            }
            catch
            { }

        }

        void tcpClient_ServerConnected(TcpServerConnectedEventArgs e)
        {          
            try
            {
                this.Dispatcher.Invoke(new OnShowMessage(OnProcessConnect), "【服务器连接信息】" + e.ToString());
            }
            catch
            { }
        }
        public void OnProcessConnect(String msg)
        {
            lbTCPState.Text = msg;
        }
        /// <summary>
        /// Logs in with the stored user and password plus the serialised device description. Sent
        /// when the server's LOGIN reply carries login=1.
        /// </summary>
        private void SendRegInfo()
        {
            IotDictionary jd = new IotDictionary(flag);
            jd.Clear();
            jd.AddNameValue("cmd", IotMonitorProtocol.LOGIN);
            jd.AddNameValue("user", setting.User);
            jd.AddNameValue("password", setting.Password);
            if (setting.bCloud) jd.AddNameValue("rmtdev", "1");            
            jd.AddNameValue("deviceinfo", iotSubDeviceSystem.GetBytes());
            byte[] bs = jd.GetBytes();
            tcpClient.Send(bs);
        }


        void tcpClient_PlaintextReceived(TcpDatagramReceivedEventArgs<string> e)
        { }

        /// <summary>
        /// Datagrams that do not decode are dropped. Decoded ones are handled synchronously on the
        /// UI thread; exceptions thrown there, such as from Enum.Parse, end in the catch here.
        /// </summary>
        void tcpClient_DatagramReceived(TcpDatagramReceivedEventArgs<byte[]> e)
        {
            if (tcpClient.Connected == false)
            {                
                return;
            }
            try
            {
                IotDictionary json = IotDictionary.ConvertBytesToIotDictionary(e.Datagram, flag);
                if (json != null)
                    this.Dispatcher.Invoke(new ProcessJson(ProcessSHMNotify), json);
            }
            catch { }
        }
       
        public delegate void ProcessJson(IotDictionary json);

        /// <summary>
        /// Dispatches on "cmd". STARTAPP ends this process. DEVSTATE asks for one state report by
        /// type. SHACTRL carries remote actions. LOGIN carries login results.
        /// </summary>
        private void ProcessSHMNotify(IotDictionary json)
        {
            if (json == null) return;
            if (setting.bShowCmd)
            {
                txtIPC.Text += "\r\n" + DateWeekTool.NowTimeString() + "\r\n-------- SHM --> ME--------\r\n" + json.ToString();
            }
            string scmd = json.GetValue("cmd");
            if (scmd == null) return;
            if (scmd == IotMonitorProtocol.STARTAPP)
            {
                AppOver();
            }
            else if (scmd == IotMonitorProtocol.DEVSTATE)
            {
                string type = json.GetValue("type");
                if (type == null) return;
                if (type == DeviceType.DO.ToString())
                    NotifySHMDOState();
                else if (type == DeviceType.AO.ToString())
                    NotifySHMAOState();
                else if (type == DeviceType.AI.ToString())
                    NotifySHMAIState();
                else if (type == DeviceType.SO.ToString())
                    NotifySHMSOState();
                else if (type == DeviceType.SI.ToString())
                {
                    string sdid = json.GetValue("sdid");
                    if (sdid == null) sdid = "";
                    NotifySHMSIState(sdid);
                }


            }
            else if (scmd == IotMonitorProtocol.SHACTRL)
            {
                string dsid = json.GetValue("dsid");
                string ssid = json.GetValue("ssid");
                string did = json.GetValue("did");
                string stype = json.GetValue("type");
                if (stype == null) return;
                // An unknown type name makes Enum.Parse throw, which tcpClient_DatagramReceived
                // absorbs.
                DeviceType et = (DeviceType)System.Enum.Parse(typeof(DeviceType), stype);
                if (et == DeviceType.SO)
                {
                    byte[] bvalues = json.GetValueArray("act");
                    if (bvalues == null) return;
                    string ssdid = json.GetValue("sdid");
                    if (ssdid == null) return;
                    // SO 0 speaks the UTF-8 text. SO 1 takes "list[,count,volume,task]" with ASCII
                    // or full-width commas: "Jazz,5,60,Night" plays PlayList\Jazz.music for 5
                    // tracks at volume 60 and runs task Night when done.
                    if (ssdid == "0")
                    {
                        string sdata = Encoding.UTF8.GetString(bvalues);
                        PlayText(sdata);
                    }
                    else if (ssdid == "1")
                    {
                        string sdata = Encoding.UTF8.GetString(bvalues);
                        setting.lastPlaycmd = sdata;
                        //    与样式" + AppId + ".music,播放次数,任务
                        string[] ss = sdata.Split(new char[] { ',', '，' });
                        int cou = setting.playcounts;
                        if (ss.Length > 1)
                            int.TryParse(ss[1], out cou);
                        if (cou < 0) cou = setting.playcounts;
                        IsPlayingClock = false;
                        IsPlayingVoice = false;
                        // The list loads and starts before the count is set, because PlayLastMusic
                        // resets playCounts to the configured value; the parsed count then
                        // replaces it.
                        LoadListAndPlay(ss[0]);
                        playCounts = cou;
                        playedCounts = 1;
                        nextrow = -1;
                        NotifySHMDOState();
                        int vol = setting.musicVol;
                        if (ss.Length > 2)
                        {
                            int.TryParse(ss[2], out vol);
                            SetVolume(vol);
                        }
                        if (ss.Length > 3)
                        {  //设置任务
                            taskname = ss[3];
                           
                        }
                    }
                    NotifySHMSOState();
                }
                else if (et == DeviceType.DO)
                {
                    string act = json.GetValue("act");
                    if (act == null) return;
                    string ssdid = json.GetValue("sdid");
                    if (ssdid == null) return;

                    // DO 0 starts or stops playback; on start the run becomes unlimited. "ON",
                    // "开启" and "1" count as on.
                    if (ssdid == "0")
                    {
                        if (act == "ON" || act == "开启" || act == "1")
                        {
                            PlayLastMusic();
                            playCounts = 0;
                        }
                        else
                        {
                            Stop();
                        }
                    }
                    else if (ssdid == "1")
                    {
                       setting.bPlayHint= (act == "ON" || act == "开启" || act=="1");
                       chkPlayHint.IsChecked = setting.bPlayHint;
                       chkSpeakTime.IsEnabled=setting.bPlayHint;
                       chkPlayHint.UpdateLayout();
                    }
                    else if(ssdid=="2")
                    {
                        // DO 2 and 3 step the volume of the whole list by 10 from the first row's
                        // volume, clamped to 0..100.
                        setting.chkAddVol = (act == "ON" || act == "开启" || act == "1");
                        chkAddVol.IsChecked = setting.chkAddVol;
                        if (AllMusics == null) return;
                        int newvol = AllMusics.Items[0].Volume;
                        newvol += 10;
                        if(newvol>100) newvol =100;
                        SetVolume(newvol);
                        NotifySHMAOState();
                    }
                    else if (ssdid == "3")
                    {
                        setting.chkSubVol = (act == "ON" || act == "开启" || act == "1");
                        chkSubVol.IsChecked = setting.chkSubVol;
                        if (AllMusics == null) return;
                        int newvol = AllMusics.Items[0].Volume;
                        newvol -= 10;
                        if (newvol < 0) newvol = 0;
                        SetVolume(newvol);
                        NotifySHMAOState();
                    }
                    NotifySHMDOState();
                }
                else if (et == DeviceType.AO)
                {
                    string act = json.GetValue("act");
                    if (act == null) return;
                    string[] ss = act.Split(new char[] { ',', '，' });
                    string ssdid = json.GetValue("sdid");                    
                    // AO 0 is "n[,count,volume]" with a 1-based row. The stored position becomes
                    // n-2, so the next track after it is row n-1 zero-based; n=1 stores -1 and
                    // starts at row 0.
                    if (ssdid == "0")
                    {
                        int whichMusic = 1;
                        int.TryParse(ss[0], out whichMusic);
                        int playcou = 0;
                        if (ss.Length > 1)
                            int.TryParse(ss[1], out playcou);
                        if (playcou < 0) playcou = 0;
                        playCounts = playcou;
                        playedCounts = 0;
                        if (whichMusic < 1) whichMusic = 1;
                        musiclast.AddListName(musicplaylistname, whichMusic - 2);
                        PlayLastMusic();
                        NotifySHMDOState();
                        int vol = setting.musicVol;
                        if (ss.Length > 2)
                        {
                            int.TryParse(ss[2], out vol);
                            SetVolume(vol);
                           NotifySHMAOState();
                        }
                    }
                    else if (ssdid == "1")
                    {
                        int vol = 50;
                        int.TryParse(ss[0], out vol);
                        SetVolume(vol);
                        NotifySHMAOState();
                    }
                    else if (ssdid == "2")
                    {
                        int ac = 0;
                        int.TryParse(ss[0], out ac);
                        if (ac < 1) return;                        
                        if (cbAudioDevices.Items.Count < ac) return;
                        cbAudioDevices.SelectedIndex = ac - 1;
                        NotifySHMAOState();
                    }

                }
            }
            else if (scmd == IotMonitorProtocol.LOGIN)
            {
                // An error closes the connection. login=1 is the server asking for credentials.
                // Anything else is success, carrying the monitor id used in every later state
                // report.
                string error = json.GetValue("error");
                if (error != null)
                {
                    tcpClient.Close();
                    return;
                }
                else
                {
                    error = json.GetValue("login");
                    if (error != null && error == "1")
                    {
                        SendRegInfo();
                        return;
                    }
                    else
                    {
                        string dmid = json.GetValue("dmid");
                        string description = json.GetValue("description");
                        try
                        {
                            DMID = ushort.Parse(dmid);
                        }
                        catch { }
                        lbAddress.Text = String.Format("监控进程{0}:{1}",DMID, description);
                        lbTCPState.Text = "连接服务器成功：" + json.GetValue("ip");
                    }
                }
            }
            else if (scmd == IotMonitorProtocol.DEVICESYSTEMINFO)
            { }
        }

        /// <summary>
        /// Sends the pending remote task once, after a limited run ends, then clears it so it
        /// cannot run twice.
        /// </summary>
        private void NotifyExecuteTask()
        {
            if (taskname == "") return;
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            jd.AddNameValue("cmd", IotMonitorProtocol.RUNTASK);
            jd.AddNameValue("appid", AppId.ToString());
            jd.AddNameValue("devid", setting.DeviceID);
            jd.AddNameValue("task", taskname);
            jd.AddNameValue("timed", "0");
            jd.AddNameValue("starttime", "0");
            NotifySHM(jd);
            taskname = "";
        }
        /// <summary>
        /// Clamps to 0..100 and writes the volume into every row, so later tracks use it too. The
        /// playing track fades to it only if actually playing. Setting the slider also triggers
        /// SetVolFactor.
        /// </summary>
        private void SetVolume(int vol)
        {
            if (vol < 0) vol = 0;
            if (vol > 100) vol = 100;
            if (AllMusics == null) return;
            for (int i = 0; i < AllMusics.Items.Count; i++)
            {
                AllMusics.Items[i].Volume = vol;
            }
            if (mAudioPlayer == null) return;
            if (mAudioPlayer.PlaybackState == PlaybackState.Playing)
            {
                mAudioPlayer.volFactor = ((float)vol) / 100;
                mAudioPlayer.fadeInOut.BeginFadeTo(500, mAudioPlayer.volFactor);
                this.lbVolFactor.Text = String.Format("{0:00}", (int)(mAudioPlayer.volFactor * 100));
            }
            sliderVol.Value = vol;
        }
        private void SetAudioDriver(int adriver)
        {
            setting.AudioDevice = (string)cbAudioDevices.Items[adriver];
            SetAudioDriver(setting.AudioDevice);

        }
        /// <summary>
        /// All three players move to the named device; the name is stored in setting.
        /// </summary>
        private void SetAudioDriver(string adriver)
        {
            setting.AudioDevice = adriver.ToString();
            AudioPlayer1.SetAudioDevice(setting.AudioDevice);
            AudioPlayer2.SetAudioDevice(setting.AudioDevice);
            ClockPlayer.SetAudioDevice(setting.AudioDevice);
        }

        /// <summary>
        /// The value is one 0/1 digit per DO in SDID order: playing, hint, add-volume,
        /// subtract-volume. Playing with hints on gives "1100".
        /// </summary>
        private void NotifySHMDOState()
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            jd.AddNameValue("cmd", IotMonitorProtocol.DEVSTATE);
            jd.AddNameValue("dmid", DMID.ToString());
            jd.AddNameValue("dsid", setting.DSID.ToString());
            jd.AddNameValue("ssid", setting.SSID.ToString());
            jd.AddNameValue("did", "0");
            jd.AddNameValue("type", DeviceType.DO.ToString());
            string value = "";
            try
            {
                if (mAudioPlayer == null) value = "0";
                else value = mAudioPlayer.PlaybackState == PlaybackState.Playing ? "1" : "0";
            } catch 
            { }

            value += setting.bPlayHint ? "1" : "0";
            value += setting.chkAddVol ? "1" : "0";
            value += setting.chkSubVol ? "1" : "0";

            jd.AddNameValue("value", value);
            NotifySHM(jd);
        }

        /// <summary>
        /// The value is "track SN,slider volume,1-based device": "-1,50,1" when nothing plays.
        /// </summary>
        private void NotifySHMAOState()
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);            
            jd.AddNameValue("cmd", IotMonitorProtocol.DEVSTATE);
            jd.AddNameValue("dmid", DMID.ToString());
            jd.AddNameValue("dsid", setting.DSID.ToString());
            jd.AddNameValue("ssid", setting.SSID.ToString());
            jd.AddNameValue("did", "0");
            jd.AddNameValue("type", DeviceType.AO.ToString());

            try
            {
                string strvalue = "";
                if (mAudioPlayer == null || CurrentPlayItem == null) strvalue = "-1";
                else strvalue = CurrentPlayItem.SN.ToString();
                strvalue += "," + ((int)sliderVol.Value).ToString();
                strvalue += "," + (cbAudioDevices.SelectedIndex + 1).ToString();                
                jd.AddNameValue("value", strvalue);
            }
            catch
            { }
            NotifySHM(jd);

        }
     
        /// <summary>
        /// Reports longitude and latitude with 6 decimals and a fixed altitude of 0.
        /// </summary>
        private void NotifySHMAIState()
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);

            string strvalue = string.Format("{0:0.000000},{1:0.000000},0", Longitude,Latitude);
  
            jd.AddNameValue("cmd", IotMonitorProtocol.DEVSTATE);
            jd.AddNameValue("dmid", DMID.ToString());
            jd.AddNameValue("dsid", setting.DSID.ToString());
            jd.AddNameValue("ssid", setting.SSID.ToString());
            jd.AddNameValue("did", "0");
            jd.AddNameValue("type", DeviceType.AI.ToString());            
            jd.AddNameValue("value", strvalue);
            NotifySHM(jd);
        }

        /// <summary>
        /// Reports the last spoken text and the last list command, joined by "*".
        /// </summary>
        private void NotifySHMSOState()
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            string info = setting.lastVoiceText + "*" + setting.lastPlaycmd;
            jd.AddNameValue("cmd", IotMonitorProtocol.DEVSTATE);
            jd.AddNameValue("dmid", DMID.ToString());
            jd.AddNameValue("dsid", setting.DSID.ToString());
            jd.AddNameValue("ssid", setting.SSID.ToString());
            jd.AddNameValue("did", "0");
            jd.AddNameValue("type", DeviceType.SO.ToString());
            jd.AddNameValue("sitype", StreamType.TEXT.ToString());
            jd.AddNameValue("value", Encoding.UTF8.GetBytes(info));
            NotifySHM(jd);
        }

        /// <summary>
        /// SI 0 sends the numbered tracks, SI 1 the playlist names separated by full-width commas,
        /// SI 2 the numbered output devices. Any other id sends all three joined by "*".
        /// </summary>
        private void NotifySHMSIState(string subid="")
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            jd.AddNameValue("cmd", IotMonitorProtocol.DEVSTATE);
            jd.AddNameValue("dmid", DMID.ToString());
            jd.AddNameValue("dsid", setting.DSID.ToString());
            jd.AddNameValue("ssid", setting.SSID.ToString());
            jd.AddNameValue("did", "0");
            if(subid!="") jd.AddNameValue("sdid", subid);
            jd.AddNameValue("type", DeviceType.SI.ToString());
            jd.AddNameValue("sitype", StreamType.TEXT.ToString());
            string musiclist="";
            string playlistnames="";
            string audiodevnames="";
            if (subid == "0")
            {
                for (int i = 0; i < AllMusics.Items.Count;i++ )
                {
                    musiclist += string.Format("({0}){1}\r\n",i+1, Path.GetFileName(AllMusics.Items[i].FileName));
                }
                jd.AddNameValue("value", Encoding.UTF8.GetBytes(musiclist));
            }
            else if (subid == "1")
            {
                string dirpath = AppDomain.CurrentDomain.BaseDirectory + "PlayList";                
                string[] files = Directory.GetFiles(dirpath, "*.music");
                string appid = AppId.ToString();                    
                for (int i = 0; i < files.Length; i++)
                {
                    string sf =Path.GetFileNameWithoutExtension(files[i]);
                    if (i < files.Length - 1)
                        playlistnames += (sf + "，");
                    else
                        playlistnames += sf;
                }
                jd.AddNameValue("value", Encoding.UTF8.GetBytes(playlistnames));
            }
            else if (subid == "2")
            {
                for (int i = 0; i < cbAudioDevices.Items.Count; i++)
                {
                    audiodevnames += string.Format("({0}){1}\r\n", i + 1, cbAudioDevices.Items[i]);
                }
                jd.AddNameValue("value", Encoding.UTF8.GetBytes(audiodevnames));
            }

            else
            {
                for (int i = 0; i < AllMusics.Items.Count; i++)
                    musiclist += string.Format("({0}){1}\r\n",i+1, Path.GetFileName(AllMusics.Items[i].FileName));
                string dirpath = AppDomain.CurrentDomain.BaseDirectory + "PlayList";
                string[] files = Directory.GetFiles(dirpath, "*.music");
                string appid = AppId.ToString();                
                for (int i = 0; i < files.Length; i++)
                {
                    string sf = Path.GetFileNameWithoutExtension(files[i]);
                    if (i < files.Length - 1)
                        playlistnames += (sf + "，");
                    else
                        playlistnames += sf;
                }
                for (int i = 0; i < cbAudioDevices.Items.Count; i++)
                {
                    audiodevnames += string.Format("({0}){1}\r\n", i + 1, cbAudioDevices.Items[i]);
                }

                jd.AddNameValue("value", Encoding.UTF8.GetBytes(musiclist + "*" + playlistnames + "*" + audiodevnames));
            }
            NotifySHM(jd);
        }

        /// <summary>
        /// A name that resolves outside the PlayList folder, for example one containing "..\", or a
        /// missing file falls back to today's list. Either way playback then continues from that
        /// list's stored position.
        /// </summary>
        private void LoadListAndPlay(string stylename)
        {
            string currentdir = AppDomain.CurrentDomain.BaseDirectory + "PlayList";
            string fn = currentdir + "\\" + string.Format("{0}.music", stylename);
            bool inPlayList = false;
            try
            {
                string basefull = Path.GetFullPath(currentdir + "\\");
                inPlayList = Path.GetFullPath(fn).StartsWith(basefull, StringComparison.OrdinalIgnoreCase);
            }
            catch
            { }
            if (!inPlayList || !File.Exists(fn)) LoadTodayMusiclist(); else LoadMusics(fn);
            PlayLastMusic();
        }


        /// <summary>
        /// Cloud mode tags every message. The message goes out only while connected, but it is
        /// still logged when display is on.
        /// </summary>
        public void NotifySHM(IotDictionary json)
        {
            if (setting.bCloud) json.AddNameValue("rmtdev", "1");
            byte[] bjson = json.GetBytes();
            if (tcpClient != null)
                if (tcpClient.Connected)
                {
                    tcpClient.Send(bjson);
                }
            if (setting.bShowCmd)
            {
                txtIPC2.Text += "\r\n" + DateWeekTool.NowTimeString() + "\r\n-------- ME --> DMM --------\r\n" + json.ToString();
            }
        }


        private void NotifySHMTextInfo(string info)
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            jd.AddNameValue("cmd", IotMonitorProtocol.TEXT);
            jd.AddNameValue("text", info);
            NotifySHM(jd);
        }
        private void NotifySHMTest()
        {
            IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
            jd.AddNameValue("cmd", IotMonitorProtocol.TESTCONECTION);
            NotifySHM(jd);
        }

        /// <summary>
        /// The 15 s tick retries the connection and sends a test message.
        /// </summary>
        private void StartCheckConnection()
        {
            tmCheckConnection.IsEnabled = false;
            tmCheckConnection.Interval = new TimeSpan(0, 0, 0, 15, 0);
            tmCheckConnection.Tick += new EventHandler(tmCheckConnection_Tick);
        }

        /// <summary>
        /// Reconnects only when a client already exists and is disconnected. TryConnection acts on
        /// the button caption, so the retry opens a connection only when ShowMessage has reset it
        /// to "开始连接".
        /// </summary>
        void tmCheckConnection_Tick(object sender, EventArgs e)
        {
            if(tcpClient!=null)if (!tcpClient.Connected)
                {
                    btnConnectSHM.IsEnabled = true;
                    TryConnection();
                }
            NotifySHMTest();
        }
        MyTcpClient tcpClient;
        SmartControlLib.iotSubDeviceSystem iotSubDeviceSystem = new SmartControlLib.iotSubDeviceSystem();
        int flag = SmartHomeChannel.SHFLAG;
        /// <summary>
        /// 2097151 is 2^21 - 1 bytes, used for both socket buffers.
        /// </summary>
        int MaxBufferSize = 2097151;
        /// <summary>
        /// Monitor id from the server's LOGIN reply, included in every state report; 0 until then.
        /// </summary>
        ushort DMID = 0;
        DispatcherTimer tmCheckConnection = new DispatcherTimer();
        /// <summary>
        /// Task name from an SO 1 command, run by NotifyExecuteTask when the limited run ends.
        /// </summary>
        string taskname = "";
        /// <summary>
        /// The button caption is the connection state: "开始连接" starts a connection if linking is
        /// enabled and a server IP is set; any other caption disconnects.
        /// </summary>
        private void TryConnection()
        {
            if ((string)btnConnectSHM.Content == "开始连接")
            {
                if (!setting.bLinkToSHP) return;
                if (setting.ServerIP == "") return;
                btnConnectSHM.Content = "断开连接";
                lbTCPState.Text = "正在连接SHM:" + setting.ServerIP;
                if (!MakeConnection(setting.ServerIP, setting.nConnectPort.ToString())) return;
            }
            else
            {
                btnConnectSHM.Content = "开始连接";
                if(tcpClient!=null)
                    tcpClient.Close();
            }
        }
        /// <summary>
        /// Saves the device description, using the channel text as description, and pushes it to
        /// the server. With no client the send throws and is ignored; the settings are saved in any
        /// case.
        /// </summary>
        private void btnSaveComm_Click(object sender, RoutedEventArgs e)
        {
            if (iotSubDeviceSystem != null)
            {
                try
                {
                    iotSubDeviceSystem.DSID = setting.DSID;
                    iotSubDeviceSystem.SSID = setting.SSID;
                    iotSubDeviceSystem.description = string.Format("语音音乐播放器{0}号", setting.SSID);
                    iotSubDeviceSystem.parentdescription = setting.Description;
                    iotSubDeviceSystem.description = this.tbChanellDes.Text;
                    iotSubDeviceSystem.SaveToFile(DeviceFileName);
                    IotDictionary jd = new IotDictionary(flag);
                    jd.Clear();
                    jd.AddNameValue("cmd", IotMonitorProtocol.DEVICESYSTEMINFO);
                    if (setting.bCloud) jd.AddNameValue("rmtdev", "1");
                    jd.AddNameValue("stream", this.iotSubDeviceSystem.GetBytes());
                    byte[] bs = jd.GetBytes();
                    tcpClient.Send(bs);
                }
                catch
                { }
            }
            setting.Save();
        }


        private void lbDeviceID_TextChanged(object sender, TextChangedEventArgs e)
        {
          
        }


        /// <summary>
        /// Without the Administrator role, it starts the executable again with the "runas" verb and
        /// kills this process. GetCommandLineArgs includes the executable path, so the new instance
        /// receives it as its first argument.
        /// </summary>
        private void StartAsAdministrator()
        {
            //获取当前Windows用户
            System.Security.Principal.WindowsIdentity self_user = System.Security.Principal.WindowsIdentity.GetCurrent();

            System.Windows.Forms.Application.EnableVisualStyles();
            //判断当前登录用户是否为管理员
            System.Security.Principal.WindowsPrincipal begin_user = new System.Security.Principal.WindowsPrincipal(self_user);
            //如果不是管理员，则启动UAC
            if (!begin_user.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                string[] arg = System.Environment.GetCommandLineArgs();
                startInfo.Arguments = String.Join(" ", arg);
                // indicates that the process should be started with elevated permissions.
                startInfo.Verb = "runas";
                System.Diagnostics.Process.Start(startInfo);
                System.Diagnostics.Process thisProc = System.Diagnostics.Process.GetCurrentProcess();
                thisProc.Kill();
            }
        }
        /// <summary>
        /// Task Scheduler COM collections are 1-based, hence the loop from 1 to Count.
        /// </summary>
        private void ShowAllTaskScheduler()
        {
            var taskService = new TaskSchedulerClass();

            taskService.Connect(null, null, null, null);
            var rootFolder = taskService.GetFolder("\\");
            var taskCollection = rootFolder.GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);
            for (int i = 1; i <= taskCollection.Count; i++)
            {
                IRegisteredTask task = taskCollection[i];
                txtIPC.Text += "\r\n" + task.Name;

            }
        }

        /// <summary>
        /// Checks the root folder only, including hidden tasks, by exact name.
        /// </summary>
        private bool TaskExists(string taskName)
        {
            var taskService = new TaskSchedulerClass();

            taskService.Connect(null, null, null, null);
            var rootFolder = taskService.GetFolder("\\");
            var taskCollection = rootFolder.GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);
            for (int i = 1; i <= taskCollection.Count; i++)
            {
                IRegisteredTask task = taskCollection[i];
                if (task.Name == taskName) return true;
            }
            return false;
        }
        /// <summary>
        /// Registers a logon task that runs this executable at highest privileges, with no time
        /// limit ("PT0S") and on battery too. Skips it if the task exists and reports failure in a
        /// message box.
        /// </summary>
        private void CreateTaskScheduler()
        {
            if (TaskExists(PlatFormName)) return;
            var taskService = new TaskSchedulerClass();

            taskService.Connect(null, null, null, null);
            ITaskDefinition taskDefinition = taskService.NewTask(0);
            taskDefinition.RegistrationInfo.Author = "VELDAFEN";
            taskDefinition.RegistrationInfo.Description = PlatFormName;
            taskDefinition.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
            ILogonTrigger LogonTask = (ILogonTrigger)taskDefinition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);
            LogonTask.Enabled = true;
            IExecAction execAction = (IExecAction)taskDefinition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            string filepath = this.GetType().Assembly.Location;
            execAction.Path = filepath;
            taskDefinition.Settings.ExecutionTimeLimit = "PT0S";
            taskDefinition.Settings.DisallowStartIfOnBatteries = false;
            taskDefinition.Settings.AllowDemandStart = true;
            ITaskFolder root = taskService.GetFolder(@"\");
            try
            {
                IRegisteredTask r = root.RegisterTaskDefinition(
                   PlatFormName, taskDefinition,
                   (int)_TASK_CREATION.TASK_CREATE,
                   null, null,
                    _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, "");
            }
            catch (Exception e)
            {
                MessageBox.Show("创建任务失败:" + e.Message);
            }
        }
        private void DeleteTask(string taskName)
        {
            var taskService = new TaskSchedulerClass();
            taskService.Connect(null, null, null, null);
            ITaskFolder root = taskService.GetFolder(@"\");
            root.DeleteTask(taskName, 0);
        }

        /// <summary>
        /// Creates or removes autostart in the mechanism chosen by OS version, matching the check
        /// in Window_Loaded.
        /// </summary>
        private void chkAutoRun_Click(object sender, RoutedEventArgs e)
        {
            if (version > 5)
            {
                if (chkAutoRun.IsChecked == true)
                    CreateTaskScheduler();
                else
                    DeleteTask(PlatFormName);
            }
            else
            {
                if (chkAutoRun.IsChecked == true)
                    SetAutoRun(autorunkeyName, applicationexe);
                else
                    DeleteAutoRun(autorunkeyName);
            }
        }
        /// <summary>
        /// Only the major version is returned; Vista and later report 6 or higher.
        /// </summary>
        private int GetWindowsVersion()
        {
            OperatingSystem os = System.Environment.OSVersion;
            PlatformID pid = os.Platform;
            int major = os.Version.Major;
            int minor = os.Version.Minor;
            return major;
        }

        string applicationexe = "";

        /// <summary>
        /// The Run key is opened under HKLM, which needs administrator rights.
        /// </summary>
        private string runkeyName = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Creates the Run key if missing and stores the executable path under the given value
        /// name; errors show in lbInfo and return false.
        /// </summary>
        public bool SetAutoRun(string keyName, string filePath)
        {
            try
            {
                Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey Run = HKLM.OpenSubKey(this.runkeyName, true);
                if (Run == null)
                    Run = HKLM.CreateSubKey(this.runkeyName);
                if (Run == null) return false;
                Run.SetValue(keyName, filePath);
                Run.Close();
                HKLM.Close();
            }
            catch (Exception ex)
            {
                lbInfo.Text = ex.Message;
                return false;
            }
            return true;
        }

        public bool DeleteAutoRun(string keyName)
        {
            try
            {
                Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey Run = HKLM.OpenSubKey(this.runkeyName, true);
                Run.DeleteValue(keyName, false);
                Run.Close();
                HKLM.Close();
            }
            catch (Exception ex)
            {
                lbInfo.Text = ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false on any exception, including a missing Run key.
        /// </summary>
        public bool AutoRunExists(string keyName)
        {
            Boolean bret = false;
            try
            {
                Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey Run = HKLM.OpenSubKey(this.runkeyName, false);
                if (Run.GetValue(keyName) != null)
                    bret = true;
                Run.Close();
                HKLM.Close();
            }
            catch
            {
                bret = false;
            }
            return bret;
        }
        GeoCoordinateWatcher watcher;
        private void chkLocation_Click(object sender, RoutedEventArgs e)
        {
            StartWatcher();
        }
        /// <summary>
        /// Creates the watcher and its handler once and tries to start it with a 60 s timeout.
        /// Unticking the box stops it.
        /// </summary>
        private void StartWatcher()
        {
            if (chkLocation.IsChecked == true)
            {
                if (watcher == null)
                {
                    watcher = new GeoCoordinateWatcher();
                    watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(Watcher_PositionChanged);
                }
                watcher.TryStart(false, TimeSpan.FromMilliseconds(60000));
            }
            else
            {
                if (watcher != null) watcher.Stop();
            }
        }
        /// <summary>
        /// Stay 0 until a position arrives; NotifySHMAIState reports whatever they hold.
        /// </summary>
        double Longitude = 0d;   //经度
        double Latitude = 0d;    //纬度
        /// <summary>
        /// Shows the new position and sends it to the monitor; errors are ignored.
        /// </summary>
        private void Watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            try
            {
                Longitude = e.Position.Location.Longitude;
                Latitude = e.Position.Location.Latitude;
                tbXYZ.Text = string.Format("经度：{0:0.000000}   纬度：{1:0.000000}", Longitude,  Latitude);
                IotDictionary jd = new IotDictionary(SmartHomeChannel.SHFLAG);
                jd.AddNameValue("cmd", IotMonitorProtocol.POSITIONCHANGED);
                jd.AddNameValue("dmid", DMID.ToString());
                jd.AddNameValue("dsid", setting.DSID.ToString());
                jd.AddNameValue("ssid", setting.SSID.ToString());
                jd.AddNameValue("did", "0");
                jd.AddNameValue("x", Longitude.ToString());
                jd.AddNameValue("y", Latitude.ToString());
                NotifySHM(jd);
            }
            catch { }
        }
        /// <summary>
        /// Set in LoadiotSubDeviceSystemInfo; ReadyToClose and btnSaveComm_Click write to it.
        /// </summary>
        string DeviceFileName;
        /// <summary>
        /// Discards the device description, deletes its file and rebuilds the defaults, which the
        /// reload then saves.
        /// </summary>
        private void btnReSetDevice_Click(object sender, RoutedEventArgs e)
        {
            iotSubDeviceSystem = new SmartControlLib.iotSubDeviceSystem();
            if (File.Exists(DeviceFileName))
            {
                try
                {
                    File.Delete(DeviceFileName);
                }
                catch
                { }
            }
            LoadiotSubDeviceSystemInfo();
        }


        /// <summary>
        /// Task name and description for Task Scheduler; Window_Loaded prefixes it with the
        /// install-folder token.
        /// </summary>
        String PlatFormName = "应阁物联网音乐及语音系统";
        String autorunkeyName = "RmtMusicPlayer";
    }
}
