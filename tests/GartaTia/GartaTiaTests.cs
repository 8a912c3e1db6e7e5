/*
 * Checks the XML-backed stores for settings, the music list, last-played positions, clock and
 * voice lists, and the two config classes, each against a GUID-named temp file. Most tests load,
 * change fields, save, load again and compare the second instance with what was set. A missing or
 * malformed file is expected to yield defaults rather than an exception. ConfigTests must null a
 * private static field between loads, or the second load returns the first object and the disk
 * round trip goes untested.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GartaTia;
using Xunit;

namespace Tests.GartaTia
{
    public class ListFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own file and tests
        /// do not share state.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");

        /// <summary>
        /// File.Delete does not throw for a missing file, so tests that never write the file still
        /// dispose cleanly.
        /// </summary>
        public void Dispose() { File.Delete(file); }

        [Theory]
        [InlineData(null)]
        [InlineData("<Setting><wwidth>abc</wwidth>")]
        public void SettingMissingOrBrokenFileGivesDefaults(string content)
        {
            // The null case leaves the file absent; the other writes XML with no closing root tag
            // and a non-numeric width, so parsing fails.
            if (content != null) File.WriteAllText(file, content);
            Setting setting = Setting.LoadSettings(file);
            Assert.True(setting.female);
            Assert.False(setting.chkHide);
            Assert.Equal("", setting.ServerIP);
            Assert.Equal(900, setting.wwidth);
            // These defaults are only required to be positive (at least one voice), not any
            // particular value.
            Assert.True(setting.HeadFileLen2 > 0 && setting.HeadFileLen3 > 0 && setting.HeadFileLen4 > 0);
            Assert.True(setting.voicecount >= 1);
        }

        [Fact]
        public void SettingSavesAndLoads()
        {
            Setting setting = Setting.LoadSettings(file);
            setting.ServerIP = "127.0.0.1";
            setting.SSID = 7;
            setting.female = false;
            setting.wleft = 12.5;
            // Save reports success as a bool rather than throwing.
            Assert.True(setting.Save());
            Setting loaded = Setting.LoadSettings(file);
            Assert.Equal("127.0.0.1", loaded.ServerIP);
            Assert.Equal(7, loaded.SSID);
            Assert.False(loaded.female);
            Assert.Equal(12.5, loaded.wleft);
        }

        [Fact]
        public void MusicsSaveAndLoad()
        {
            Musics musics = Musics.Load(file);
            // Loading a missing file still records the path, so the later Save writes to it.
            Assert.Equal(file, musics.FileName);
            Assert.Empty(musics.Items);
            musics.Items.Add(new MusicItem { FileName = "a.mp3", Duration = 61000, Volume = 40, Used = false });
            musics.Items.Add(new MusicItem { FileName = "b.mp3" });
            // SetNumber numbers SN from 1 in list order, which the reload below checks as 1, 2.
            musics.SetNumber();
            Assert.True(musics.Save());
            Musics loaded = Musics.Load(file);
            Assert.Equal(new[] { 1, 2 }, loaded.Items.Select(m => m.SN));
            MusicItem a = loaded.Items[0];
            Assert.Equal(new object[] { "a.mp3", 61000, 40, false }, new object[] { a.FileName, a.Duration, a.Volume, a.Used });
            // The second item never set Used, so MusicItem's Used defaults to true and that
            // default survives the round trip.
            Assert.True(loaded.Items[1].Used);
        }

        /// <summary>
        /// Rows give the used flags, the last index and the expected next used index, searching
        /// forward and wrapping. "1010" from 1 gives 2 and from 2 wraps to 0. From -1 the search
        /// starts at 0. An out-of-range 9 on "0110" still finds 1. "010" from 1 wraps back to
        /// itself. No used item, or an empty list, gives -1.
        /// </summary>
        [Theory]
        [InlineData("1010", -1, 0)]
        [InlineData("1010", 0, 2)]
        [InlineData("1010", 1, 2)]
        [InlineData("1010", 2, 0)]
        [InlineData("1010", 3, 0)]
        [InlineData("010", 1, 1)]
        [InlineData("0110", 9, 1)]
        [InlineData("000", -1, -1)]
        [InlineData("", -1, -1)]
        public void NextMusicFindsNextUsedItem(string used, int last, int next)
        {
            Musics musics = new Musics();
            foreach (char c in used) musics.Items.Add(new MusicItem { Used = c == '1' });
            Assert.Equal(next, musics.NextMusic(last));
        }

        [Fact]
        public void MusicItemCopyKeepsSN()
        {
            MusicItem item = new MusicItem { SN = 5, FileName = "x.mp3", Duration = 3, Volume = 7 };
            MusicItem copy = new MusicItem();
            // Copy writes this item's fields into the argument, SN included.
            item.Copy(copy);
            Assert.Equal(new object[] { 5, "x.mp3", 3, 7 }, new object[] { copy.SN, copy.FileName, copy.Duration, copy.Volume });
        }

        [Fact]
        public void MusicLastKeepsPositionsInItsFile()
        {
            MusicLast last = new MusicLast(file);
            Assert.Equal(-1, last.GetLastPosition("MusicList"));
            // A second AddListName for the same name replaces the stored position (3, then 5), and
            // each call persists to the file, as the fresh instance below shows.
            last.AddListName("MusicList", 3);
            last.AddListName("周一", -1);
            last.AddListName("MusicList", 5);
            MusicLast loaded = new MusicLast(file);
            Assert.Equal(5, loaded.GetLastPosition("MusicList"));
            // A stored -1 reads back the same as an unknown name, so callers cannot tell the two
            // apart.
            Assert.Equal(-1, loaded.GetLastPosition("周一"));
            Assert.Equal(-1, loaded.GetLastPosition("other"));
        }

        [Theory]
        [InlineData(true, @"ClockFile\Female\0630.mp3")]
        [InlineData(false, @"ClockFile\Male\0630.mp3")]
        public void ClockListOfMissingFileHas48HalfHourSlots(bool female, string slot13)
        {
            // With no file, Load builds 48 half-hour slots. Index 13 is 13 × 1800 = 23400 s, i.e.
            // 06:30, and its file sits in the Female or Male folder according to the flag. SN runs
            // from 1, so index 47 has SN 48.
            ClockList list = ClockList.Load(file, female);
            Assert.Equal(48, list.Items.Count);
            Assert.Equal(slot13, list.Items[13].FileName);
            Assert.Equal(13 * 1800, list.Items[13].Time);
            Assert.Equal(48, list.Items[47].SN);
            // Only slots 12 to 45 (06:00 to 22:30) start enabled.
            Assert.Equal(Enumerable.Range(0, 48).Select(i => i >= 12 && i <= 45), list.Items.Select(c => c.Used));
        }

        [Fact]
        public void ClockListLoadTrimsTo48()
        {
            ClockList list = new ClockList(file);
            for (int i = 0; i < 50; i++) list.Items.Add(new ClockItem { Time = i, Volume = 33 });
            Assert.True(list.Save());
            // Fifty items were saved, but Load keeps the first 48. Index 47 still holds Time 47,
            // so the tail is what gets dropped.
            ClockList loaded = ClockList.Load(file);
            Assert.Equal(48, loaded.Items.Count);
            Assert.Equal(47, loaded.Items[47].Time);
            Assert.All(loaded.Items, c => Assert.Equal(33, c.Volume));
        }

        [Fact]
        public void VoiceListSortsByTimeAndSaves()
        {
            VoiceList list = VoiceList.Load(file);
            Assert.Empty(list.Items);
            foreach (int t in new[] { 300, 100, 200 })
                list.Items.Add(new VoiceItem { Time = t, Text = "t" + t });
            // Sort orders by Time. The test never sets SN, yet the reload expects 1..3 in sorted
            // order, so saving or loading renumbers the items.
            list.Sort();
            Assert.True(list.Save());
            VoiceList loaded = VoiceList.Load(file);
            Assert.Equal(new[] { "t100", "t200", "t300" }, loaded.Items.Select(v => v.Text));
            Assert.Equal(new[] { 1, 2, 3 }, loaded.Items.Select(v => v.SN));
        }
    }

    /// <summary>
    /// Config and ConfigReg keep the first instance loaded for the process; the tests clear that cache to load again.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");

        public void Dispose() { File.Delete(file); }

        static void ClearCache(Type type, string field)
        {
            // GetField returns null if the name is wrong, and the call then throws, so the names
            // passed in must match the private static fields exactly.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void ConfigSavesAndLoads()
        {
            // The cache is cleared before the first load too, because another test in the process
            // may already have filled it from a different file.
            ClearCache(typeof(Config), "config");
            Config config = Config.Loadconfigs(file);
            Assert.Equal("", config.sRegCode);
            Assert.Equal("张三", config.sName);
            config.sName = "李四";
            config.sRegCode = "code";
            config.Save();
            ClearCache(typeof(Config), "config");
            Config loaded = Config.Loadconfigs(file);
            // NotSame shows the cache really was reset and the values below came from disk.
            Assert.NotSame(config, loaded);
            Assert.Equal(new[] { "李四", "code" }, new[] { loaded.sName, loaded.sRegCode });
        }

        [Fact]
        public void ConfigRegSavesAndLoads()
        {
            ClearCache(typeof(ConfigReg), "configreg");
            ConfigReg reg = ConfigReg.Loadconfigs(file);
            Assert.Equal("", reg.nID);
            reg.nID = "abc";
            reg.sVersion = "1.0";
            reg.Save();
            ClearCache(typeof(ConfigReg), "configreg");
            ConfigReg loaded = ConfigReg.Loadconfigs(file);
            Assert.NotSame(reg, loaded);
            Assert.Equal(new[] { "abc", "1.0" }, new[] { loaded.nID, loaded.sVersion });
        }
    }
}
