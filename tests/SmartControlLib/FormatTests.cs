/*
 * Round trips check three binary formats: the flagged name/value dictionary, the big-endian field
 * helpers and the scene, plan and timed-task files. The dictionary tests build one sample and
 * compare it through Render against copies parsed from its bytes and from its hex string. The
 * malformed-buffer tests edit clones of that sample's bytes. The field test writes one value of
 * each kind and reads them back in the same order. It then keeps reading past the end to get the
 * defaults. The scene test reuses one temporary file for all three file types, each under its own
 * flag, and deletes it in the finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SmartControlLib;
using Xunit;

namespace Tests.SmartControlLib
{
    public class IotDictionaryTests
    {
        /// <summary>
        /// The same flag goes to the constructor and to the parser. Parsing with any other flag
        /// gives null, as the malformed-buffer test shows.
        /// </summary>
        const int Flag = 0x5A5A5A5A;

        /// <summary>
        /// The first three entries are always added, so any count below 3 still gives three
        /// entries. Padding entries are named k3 upward and have empty values. For example,
        /// Sample(100) holds 100 entries, the most the parser accepts, while Sample(101) is
        /// rejected.
        /// </summary>
        static IotDictionary Sample(int entries)
        {
            IotDictionary d = new IotDictionary(Flag);
            d.AddNameValue("cmd", IotMonitorProtocol.DEVSTATE);
            d.AddNameValue("名字", "值,1");
            d.AddNameValue("stream", new byte[] { 0, 255, 7 });
            for (int i = 3; i < entries; i++) d.AddNameValue("k" + i, "");
            return d;
        }

        /// <summary>
        /// Every value is shown as hex in name order, for example stream=00-FF-07. Equal renders
        /// therefore mean the same names in the same order with byte-identical values.
        /// </summary>
        static string Render(IotDictionary d)
        {
            return string.Join("|", d.GetNames().Select(n => n + "=" + BitConverter.ToString(d.GetValueArray(n))));
        }

        [Fact]
        public void BytesAndHexFormReadBack()
        {
            IotDictionary d = Sample(3);
            byte[] bytes = d.GetBytes();
            // Bytes 4 to 7 hold the total buffer length as a big-endian int.
            Assert.Equal(bytes.Length, (bytes[4] << 24) + (bytes[5] << 16) + (bytes[6] << 8) + bytes[7]);
            // An empty dictionary is 12 bytes, so every entry starts at offset 12.
            Assert.Equal(12, new IotDictionary(Flag).GetBytes().Length);
            Assert.Equal(Render(d), Render(IotDictionary.ConvertBytesToIotDictionary(bytes, Flag)));
            Assert.Equal(Render(d), Render(IotDictionary.ConvertBytesToIotDictionary(d.GetHexString(), Flag)));
            Assert.Equal("值,1", IotDictionary.ConvertBytesToIotDictionary(bytes, Flag).GetValue("名字"));
            Assert.NotNull(IotDictionary.ConvertBytesToIotDictionary(Sample(100).GetBytes(), Flag));
        }

        [Fact]
        public void MalformedBuffersGiveNull()
        {
            byte[] good = Sample(3).GetBytes();
            // Each call clones the good buffer, so every mutation starts from unchanged bytes.
            Func<Action<byte[]>, byte[]> bad = change => { byte[] b = (byte[])good.Clone(); change(b); return b; };
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(good, Flag + 1));
            // Seven bytes end before the length field is complete.
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(good.Take(7).ToArray(), Flag));
            // One byte short of the length written in the header.
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(good.Take(good.Length - 1).ToArray(), Flag));
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(Sample(101).GetBytes(), Flag));
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(bad(b => b[12] = 0x7F), Flag));      // name length past the data
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(bad(b => b[12] = 0xFF), Flag));      // negative name length
            // The name length fills bytes 12 to 15 and "cmd" fills 16 to 18, so byte 19 is the
            // high byte of the first value's length.
            Assert.Null(IotDictionary.ConvertBytesToIotDictionary(bad(b => b[19] = 0x7F), Flag));      // value length past the data
        }

        [Fact]
        public void AStreamValueHoldsTheWholeStreamWhateverItsPosition()
        {
            MemoryStream s = new MemoryStream();
            // Writing leaves the stream position at 3, its end, yet the stored value still holds
            // all three bytes.
            s.Write(new byte[] { 1, 2, 3 }, 0, 3);
            IotDictionary d = new IotDictionary(Flag);
            d.AddNameValue("stream", s);
            Assert.Equal(new byte[] { 1, 2, 3 }, d.GetValueArray("stream"));
        }
    }

    public class StreamReadWriteTests
    {
        [Fact]
        public void BigEndianFieldsReadBackAndShortReadsGiveDefaults()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            StreamReadWrite.WriteInt(bw, 0x01020304);
            StreamReadWrite.WriteShort(bw, 0x1234);
            StreamReadWrite.WriteInt(bw, -2);
            StreamReadWrite.WriteString(bw, "名a");
            StreamReadWrite.WriteDouble(bw, -1.25);
            StreamReadWrite.WriteBytes(bw, null);
            StreamReadWrite.WriteBytes(bw, new byte[] { 9, 8 });
            StreamReadWrite.WriteBoolean(bw, true);
            StreamReadWrite.WriteByte(bw, 200);
            // Only the first 14 bytes are checked. That is the int, the short, -2 as FF FF FF FE,
            // and the string's 4-byte length prefix. "名a" is 4 bytes in UTF-8: 3 for the ideograph
            // and 1 for the letter.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0x12, 0x34, 0xFF, 0xFF, 0xFF, 0xFE, 0, 0, 0, 4 }, ms.ToArray().Take(14));

            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms);
            Assert.Equal(0x01020304, StreamReadWrite.ReadInt(br));
            Assert.Equal(0x1234, StreamReadWrite.ReadShort(br));
            Assert.Equal(-2, StreamReadWrite.ReadInt(br));
            Assert.Equal("名a", StreamReadWrite.ReadString(br));
            Assert.Equal(-1.25, StreamReadWrite.ReadDouble(br));
            Assert.Empty(StreamReadWrite.ReadBytes(br));
            Assert.Equal(new byte[] { 9, 8 }, StreamReadWrite.ReadBytes(br));
            Assert.True(StreamReadWrite.ReadBoolean(br));
            Assert.Equal(200, StreamReadWrite.ReadByte(br));

            // All data has been read by this point, so each read here hits the end of the stream
            // and returns its type's default instead of throwing.
            Assert.Equal(0, StreamReadWrite.ReadInt(br));
            Assert.Equal(0, StreamReadWrite.ReadShort(br));
            Assert.Equal("", StreamReadWrite.ReadString(br));
            Assert.Equal(0.0, StreamReadWrite.ReadDouble(br));
            Assert.Empty(StreamReadWrite.ReadBytes(br));
            Assert.False(StreamReadWrite.ReadBoolean(br));
        }
    }

    public class SceneFileTests
    {
        [Fact]
        public void SceneTaskScenePlansAndTimedTasksSaveAndLoad()
        {
            string file = Model.TempFile();
            try
            {
                SceneTask scene = new SceneTask(11, file, true, 5);
                for (int i = 0; i < 3; i++) scene.Items.Add(Model.Fill(new TaskItem(), i));
                Assert.True(scene.SaveToFile());
                Assert.Equal(scene.Items.Select(Model.Dump), new SceneTask(11, file).Items.Select(Model.Dump));
                Assert.Empty(new SceneTask(12, file).Items);
                TaskItem source = scene.Items[2], copy = new TaskItem(), fromBytes = new TaskItem();
                // Copy and the GetBytes/ReadFromBuffer round trip must both reproduce every field.
                TaskItem.Copy(ref source, ref copy);
                fromBytes.ReadFromBuffer(source.GetBytes());
                Assert.Equal(Model.Dump(source), Model.Dump(copy));
                Assert.Equal(Model.Dump(source), Model.Dump(fromBytes));
                // The file keeps its 8-byte header and the first item only. Reloading yields just
                // that item, and the cut-off tail is dropped without an error.
                File.WriteAllBytes(file, File.ReadAllBytes(file).Take(8 + scene.Items[0].GetBytes().Length).ToArray());   // cut after the first item
                Assert.Equal(new[] { Model.Dump(scene.Items[0]) }, new SceneTask(11, file).Items.Select(Model.Dump));

                // The same file is overwritten with a different type and flag, so each load can
                // only see what was saved last.
                ScenePlans plans = new ScenePlans(21, file);
                for (int i = 0; i < 3; i++) plans.Items.Add(Model.Fill(new ScenePlansItem(), i));
                Assert.True(plans.SaveToFile());
                Assert.Equal(plans.Items.Select(Model.Dump), new ScenePlans(21, file).Items.Select(Model.Dump));
                Assert.Empty(new ScenePlans(22, file).Items);

                TimedTasks timed = new TimedTasks(31, file);
                // One item keeps its default name, so a missing name must also survive the round
                // trip.
                timed.Items.Add(new TimedTaskItem());                                   // name never set
                timed.Items.Add(new TimedTaskItem { TaskName = "夜间" });
                timed.Items[0].RunTime.Add(new TimeRange { StartTime = 60, EndTime = 120 });
                timed.Items[1].RunTime.Add(new TimeRange { StartTime = 1320, EndTime = 1439 });
                // An item can hold several ranges, and they must reload in the order they were
                // added.
                timed.Items[1].RunTime.Add(new TimeRange { StartTime = 0, EndTime = 360 });
                Assert.True(timed.SaveToFile());
                Assert.Equal(timed.Items.Select(Model.Dump), new TimedTasks(31, file).Items.Select(Model.Dump));
                Assert.Empty(new TimedTasks(32, file).Items);
            }
            finally { File.Delete(file); }
        }
    }
}
