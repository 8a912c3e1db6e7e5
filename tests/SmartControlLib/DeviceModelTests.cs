/*
 * Checks the device model: a monitor system holding device systems, subsystems, devices and their
 * DI/DO/AI/AO/SI/SO points, plus a device catalogue and the plugin registry. Model fills each
 * writable public member from a seed and renders a whole object graph as one name-sorted text
 * dump. Round trips through file, bytes, Copy or dictionary are therefore checked by comparing two
 * dumps. Other tests cover culture-independent number storage, change events, GetState text,
 * IotDMPs lookups, and loading a plugin assembly compiled during the test.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using SmartControlLib;
using Xunit;

namespace Tests.SmartControlLib
{
    /// <summary>Fills and renders the public fields/properties of the model objects, so a tree can be compared field by field.</summary>
    internal static class Model
    {
        /// <summary>
        /// Members Dump leaves out, because the round-trip tests do not expect them to match
        /// between the original and the rebuilt copy.
        /// </summary>
        static readonly string[] NotStored = { "owner", "iMonitorSystemMethod", "FileName" };

        static IEnumerable<MemberInfo> Members(Type t)
        {
            // Public fields come first, then properties, in reflection order. Dump sorts by name,
            // but Fill's running counter follows this order.
            return t.GetFields().Cast<MemberInfo>().Concat(t.GetProperties());
        }

        internal static T Fill<T>(T o, int seed)
        {
            // Each seed starts its own block of numbers. Seed 3 starts at 48, 49 and so on, so
            // values stay distinct across the objects of one tree.
            int n = seed * 16;
            foreach (MemberInfo m in Members(o.GetType()))
            {
                PropertyInfo p = m as PropertyInfo;
                // Read-only properties are skipped before the counter advances, so they use no
                // number.
                if (p != null && !p.CanWrite) continue;
                Type t = p != null ? p.PropertyType : ((FieldInfo)m).FieldType;
                Array values = t.IsEnum ? Enum.GetValues(t) : null;
                // Strings carry a non-ASCII character, a comma, the member name and the counter.
                // Enums take index 1 + seed % (count - 1), never index 0: seed 5 with four values
                // gives 1 + 5 % 3 = 3. Doubles get a .5 fraction. ChangeType throws if n does not
                // fit the type, for example a byte member once n passes 255.
                object v = t == typeof(string) ? "名," + m.Name + n
                    : t == typeof(bool) ? true
                    : t == typeof(byte[]) ? new byte[] { (byte)n, 1 }
                    : t.IsEnum ? values.GetValue(1 + seed % (values.Length - 1))
                    : t.IsPrimitive ? Convert.ChangeType(t == typeof(double) ? n + 0.5 : n, t)
                    : null;
                n++;
                // Unsupported member types have already used up a number, so later members keep
                // their expected values.
                if (v == null) continue;
                if (p != null) p.SetValue(o, v); else ((FieldInfo)m).SetValue(o, v);
            }
            return o;
        }

        internal static string Dump(object o)
        {
            // Nulls become "". Strings and value types use ToString, which is culture-dependent,
            // but both dumps in a comparison are made under the same culture.
            if (o == null || o is string || o is ValueType) return o + "";
            // byte[] is tested before IEnumerable, as string is above, so arrays print as hex
            // pairs and not as a list of elements.
            if (o is byte[]) return BitConverter.ToString((byte[])o);
            if (o is IEnumerable) return "[" + string.Join(";", ((IEnumerable)o).Cast<object>().Select(Dump)) + "]";
            // Any other object prints as its type name followed by its stored members sorted by
            // name. The recursion pulls child lists into the same string, so one comparison covers
            // a whole tree.
            return o.GetType().Name + "{" + string.Join(",", Members(o.GetType()).Where(m => !NotStored.Contains(m.Name)).OrderBy(m => m.Name)
                .Select(m => m.Name + "=" + Dump(m is PropertyInfo ? ((PropertyInfo)m).GetValue(o) : ((FieldInfo)m).GetValue(o)))) + "}";
        }

        /// <summary>Monitor system 7 (its description left unset) → device system → subsystem → two devices with
        /// one filled point of each kind plus an SO left at its defaults.</summary>
        internal static MonitorSystemBase BuildTree(string file)
        {
            MonitorSystemBase ms = new MonitorSystemBase(file) { DMID = 7, X = 1.5 };
            // Each level comes from its parent's factory method and is then added to the parent's
            // list explicitly.
            IDeviceSystemBase ds = Fill(ms.NewDeviceSystem(), 1);
            ms.DeviceSystems.Add(ds);
            ISubDeviceSystemBase ss = Fill(ds.NewSubDeviceSystem(), 2);
            ds.SubDeviceSystems.Add(ss);
            for (int i = 0; i < 2; i++)
            {
                IDevice d = Fill(ss.NewDevice(), 3 + i);
                ss.Devices.Add(d);
                d.DIDevices.Add(Fill(d.NewDeviceDI(), 5));
                d.DODevices.Add(Fill(d.NewDeviceDO(), 6));
                d.AIDevices.Add(Fill(d.NewDeviceAI(), 7));
                d.AODevices.Add(Fill(d.NewDeviceAO(), 8));
                d.SIDevices.Add(Fill(d.NewDeviceSI(), 9));
                d.SODevices.Add(Fill(d.NewDeviceSO(), 10));
                d.SODevices.Add(d.NewDeviceSO());
            }
            return ms;
        }

        internal static string TempFile()
        {
            // The "N" format gives a GUID without hyphens, so each call names a fresh file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".iot");
        }
    }

    public class DeviceTreeTests
    {
        [Fact]
        public void TreeSurvivesFileBytesAndCopy()
        {
            string file = Model.TempFile();
            try
            {
                MonitorSystemBase built = Model.BuildTree(file);
                built.SaveToFile();
                // The dump is taken after saving, so anything SaveToFile changes on the object is
                // part of the expected text.
                string expected = Model.Dump(built);
                // The constructor given an existing path loads from that file.
                Assert.Equal(expected, Model.Dump(new MonitorSystemBase(file)));
                Assert.Equal(expected, Model.Dump(built.Copy()));
                // The empty path gives a fresh instance that is then filled from the byte form
                // alone.
                IMonitorSystemBase fromBytes = new MonitorSystemBase("");
                fromBytes.ReadFromBuffer(built.GetBytes());
                Assert.Equal(expected, Model.Dump(fromBytes));

                IDevice dev = built.DeviceSystems[0].SubDeviceSystems[0].Devices[1];
                IEnumerable<IWriteReadInterface> parts = new IEnumerable[] { dev.DIDevices, dev.DODevices, dev.AIDevices, dev.AODevices, dev.SIDevices, dev.SODevices }
                    .SelectMany(l => l.Cast<IWriteReadInterface>()).Concat(new IWriteReadInterface[] { dev });
                // Each point and the device itself must also round-trip on its own bytes, not only
                // inside the whole tree.
                foreach (IWriteReadInterface part in parts)
                {
                    // Device is built with a null argument; the point types are created through
                    // their parameterless constructors.
                    IWriteReadInterface again = part is Device ? new Device(null) : (IWriteReadInterface)Activator.CreateInstance(part.GetType());
                    again.ReadFromBuffer(part.GetBytes());
                    Assert.Equal(Model.Dump(part), Model.Dump(again));
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void AFileOpenForReadingStillLoadsAndAFailedSaveReportsFalse()
        {
            string file = Model.TempFile();
            try
            {
                MonitorSystemBase built = Model.BuildTree(file);
                built.SaveToFile();
                // The file stays open read-only with FileShare.Read while loading, so loading must
                // not ask for write access.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal(Model.Dump(built), Model.Dump(new MonitorSystemBase(file)));
                }
                // Writes to /dev/full fail with no space left. SaveToFile is expected to report
                // false rather than throw.
                Assert.False(new iotSubDeviceSystem().SaveToFile("/dev/full"));   // disk full
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void AnalogPointsAreStoredInThePointFormWhateverTheCulture()
        {
            CultureInfo was = Thread.CurrentThread.CurrentCulture;
            try
            {
                DeviceAO ao = new DeviceAO { AoValue = 1.5, AoMin = 0.25, AoMax = 1234.75, X = 3.5 };
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // en-US writes 1.5 and de-DE writes 1,5, so equal bytes under both cultures show
                // the numbers are stored the same way in either culture.
                byte[] pointForm = ao.GetBytes();
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(pointForm, ao.GetBytes());
                DeviceAO back = new DeviceAO();
                back.ReadFromBuffer(pointForm);
                Assert.Equal(Model.Dump(ao), Model.Dump(back));
            }
            finally { Thread.CurrentThread.CurrentCulture = was; }
        }

        [Fact]
        public void SettingAPointRaisesItsChangeEventOnceWithTheNewValue()
        {
            Device dev = new Device(null);
            List<object> seen = new List<object>();
            IDeviceDI di = dev.NewDeviceDI(); di.OnDigitalDataChanged += e => seen.Add(e.Data);
            IDeviceDO dout = dev.NewDeviceDO(); dout.OnDigitalDataChanged += e => seen.Add(e.Data);
            IDeviceAI ai = dev.NewDeviceAI(); ai.OnAnalogDataChanged += e => seen.Add(e.Data);
            IDeviceAO ao = dev.NewDeviceAO(); ao.OnAnalogDataChanged += e => seen.Add(e.Data);
            IDeviceSI si = dev.NewDeviceSI(); si.OnStreamDataChanged += e => seen.Add(Encoding.UTF8.GetString(e.Data));
            IDeviceSO so = dev.NewDeviceSO(); so.OnStreamDataChanged += e => seen.Add(Encoding.UTF8.GetString(e.Data));

            // Each point is set to the same value twice, yet the expected list holds one entry per
            // point, so only a real change raises the event.
            di.HasSignal = true; di.HasSignal = true;
            dout.PowerState = PowerState.PowerOFF; dout.PowerState = PowerState.PowerOFF;   // Open type: PowerOFF means output ON
            ai.AiValue = 12.5; ai.AiValue = 12.5;
            ao.AoValue = 0.25;
            // The second array is a new object with the same bytes and raises nothing, so the
            // change check compares content, not references.
            si.SiValue = Encoding.UTF8.GetBytes("hi"); si.SiValue = Encoding.UTF8.GetBytes("hi");
            so.SoValue = Encoding.UTF8.GetBytes("yo");
            Assert.Equal(new object[] { true, true, 12.5, 0.25, "hi", "yo" }, seen);
        }

        [Fact]
        public void GetStateListsEachKindOfPoint()
        {
            Device dev = new Device(null);
            IDeviceDI di = dev.NewDeviceDI(); di.SDID = 1; di.UnitName = "门"; di.HasSignal = true; dev.DIDevices.Add(di);
            di = dev.NewDeviceDI(); di.SDID = 2; di.UnitName = "窗"; dev.DIDevices.Add(di);
            IDeviceDO dout = dev.NewDeviceDO(); dout.SDID = 3; dout.UnitName = "灯"; dev.DODevices.Add(dout);
            dout = dev.NewDeviceDO(); dout.SDID = 4; dout.DoType = DOType.Close; dev.DODevices.Add(dout);
            IDeviceAI ai = dev.NewDeviceAI(); ai.SDID = 5; ai.DotPlace = 2; ai.AiValue = 12.5; ai.UnitName = "V"; dev.AIDevices.Add(ai);
            ai = dev.NewDeviceAI(); ai.SDID = 6; ai.AiValue = 7; ai.UnitName = "A"; dev.AIDevices.Add(ai);
            IDeviceAO ao = dev.NewDeviceAO(); ao.SDID = 7; ao.DotPlace = 1; ao.AoValue = 0.5; ao.UnitName = "%"; dev.AODevices.Add(ao);
            IDeviceSI si = dev.NewDeviceSI(); si.SDID = 8; si.SiValue = Encoding.UTF8.GetBytes("hi"); dev.SIDevices.Add(si);
            si = dev.NewDeviceSI(); si.SDID = 9; si.StreamType = StreamType.IMAGE; dev.SIDevices.Add(si);
            IDeviceSO so = dev.NewDeviceSO(); so.SDID = 10; so.StreamType = StreamType.AUDIO; dev.SODevices.Add(so);

            // DI entries are "(SDID)name" plus √ or ㄨ, each followed by a space.
            Assert.Equal("(1)门√ (2)窗ㄨ ", dev.GetState(DeviceType.DI));
            // The second DO has no name and the Close type, so with PowerState at its default it
            // shows √ where the first shows ㄨ.
            Assert.Equal("(3)灯ㄨ (4)√ ", dev.GetState(DeviceType.DO));
            // AI prints with DotPlace decimals, so 12.5 with 2 gives 12.50 and 7 with the default
            // gives 7. The entries are joined by a full-width comma with no trailing separator.
            Assert.Equal("(5)12.50V， (6)7A", dev.GetState(DeviceType.AI));
            Assert.Equal("(7)0.5%", dev.GetState(DeviceType.AO));
            // An SI of the default stream type shows its bytes as text; one set to IMAGE shows the
            // type name instead.
            Assert.Equal("(8)hi (9)IMAGE ", dev.GetState(DeviceType.SI));
            Assert.Equal("(10)AUDIO ", dev.GetState(DeviceType.SO));
            // An unknown kind gives an empty string.
            Assert.Equal("", dev.GetState(DeviceType.Unknow));
        }

        [Fact]
        public void CatalogueSurvivesFileBytesAndDictionary()
        {
            iotSubDeviceSystem cat = Model.Fill(new iotSubDeviceSystem(), 1);
            for (int i = 0; i < 2; i++)
            {
                DeviceInfo info = Model.Fill(new DeviceInfo(), 2 + i);
                info.Memo = "";   // Memo is not part of the stream
                foreach (List<DeviceDescription> l in new[] { info.DIDevices, info.DODevices, info.AIDevices, info.AODevices, info.SIDevices, info.SODevices })
                    l.Add(Model.Fill(new DeviceDescription(), 4 + i));
                info.DODevices[0].doType = DOType.SW;
                cat.Devices.Add(info);
            }
            string file = Model.TempFile();
            try
            {
                // The catalogue must come back the same from a file and from its byte form.
                cat.SaveToFile(file);
                iotSubDeviceSystem fromFile = new iotSubDeviceSystem();
                fromFile.ReadFromFile(file);
                iotSubDeviceSystem fromBytes = new iotSubDeviceSystem();
                fromBytes.ReadFromBuffer(cat.GetBytes());
                Assert.Equal(Model.Dump(cat), Model.Dump(fromFile));
                Assert.Equal(Model.Dump(cat), Model.Dump(fromBytes));
            }
            finally { File.Delete(file); }

            DeviceInfo source = Model.Fill(new DeviceInfo(), 6);
            source.SSID = 0;   // SSID is not carried by the dictionary
            DeviceInfo back = new DeviceInfo();
            // The device info is turned into a dictionary, then to bytes, then parsed with the
            // SHFLAG channel and converted back into a fresh object.
            back.IotDictionaryToDeviceInfo(IotDictionary.ConvertBytesToIotDictionary(source.DeviceInfoToIotDictionary().GetBytes(), SmartHomeChannel.SHFLAG));
            Assert.Equal(Model.Dump(source), Model.Dump(back));

            IotDictionary partial = new IotDictionary(SmartHomeChannel.SHFLAG);
            partial.AddNameValue("did", "x");
            partial.AddNameValue("memo", "m");
            // A partial dictionary updates only what it can. Its "did" entry "x" leaves DID as it
            // was, the absent description keeps the old value, and memo is applied.
            back.IotDictionaryToDeviceInfo(partial);
            Assert.Equal(source.DID, back.DID);
            Assert.Equal(source.description, back.description);
            Assert.Equal("m", back.Memo);
        }
    }

    public class IotDMPsTests
    {
        [Fact]
        public void LookupsAndInfoStringsWalkTheTree()
        {
            MonitorSystemBase ms = Model.BuildTree("");
            IotDMPs dmps = new IotDMPs();
            // The three lists are parallel: a plugin's system, its assembly and its appid share an
            // index.
            dmps.monitorsystems.Add(ms); dmps.assemblys.Add(null); dmps.appids.Add(ms.DMID);
            IDeviceSystemBase ds = ms.DeviceSystems[0];
            ISubDeviceSystemBase ss = ds.SubDeviceSystems[0];
            IDevice dev = ss.Devices[1];
            // Only one system is registered, so a + 1 is an appid with no match.
            ushort a = ms.DMID, other = (ushort)(a + 1);

            Assert.Same(dev, IotDMPs.GetDevice(dmps, a, ds.DSID, ss.SSID, dev.DID));
            // A mismatch at any level of appid, DSID, SSID and DID gives null rather than a nearby
            // device.
            Assert.Null(IotDMPs.GetDevice(dmps, a, ds.DSID, other, dev.DID));
            Assert.Null(IotDMPs.GetDevice(dmps, other, ds.DSID, ss.SSID, dev.DID));
            Assert.Same(dev.AODevices[0], IotDMPs.GetOneSubdevice(dmps, a, ds.DSID, ss.SSID, dev.DID, dev.AODevices[0].SDID, "AO"));
            // The kind string is compared case-sensitively: "AO" finds the point and "ao" does
            // not.
            Assert.Null(IotDMPs.GetOneSubdevice(dmps, a, ds.DSID, ss.SSID, dev.DID, dev.AODevices[0].SDID, "ao"));
            Assert.Same(dev.SIDevices[0], IotDMPs.GetSISubDevice(dev, dev.SIDevices[0].SDID.ToString()));
            // GetSISubDevice takes the SDID as text, and a non-number finds nothing.
            Assert.Null(IotDMPs.GetSISubDevice(dev, "x"));

            Assert.Equal(new[] { ds.DSID + "(" + ds.Description + ")" }, dmps.GetDeviceSystemInfo(a));
            Assert.Equal(new[] { ss.SSID + "(" + ss.Description + ")" }, dmps.GetSubDeviceSystemInfo(a, ds.DSID));
            Assert.Equal(ss.Devices.Select(d => d.DID + "(" + d.DeviceName + ")"), dmps.GetDeviceInfo(a, ds.DSID, ss.SSID));
            Func<IBaseDevice, object, string> line = (p, third) => p.SDID + "," + p.DeviceType + "," + third + "," + p.FunctionDescription;
            IDeviceDI di = dev.DIDevices[0]; IDeviceDO dout = dev.DODevices[0]; IDeviceAI ai = dev.AIDevices[0];
            IDeviceAO ao = dev.AODevices[0]; IDeviceSI si = dev.SIDevices[0]; IDeviceSO so = dev.SODevices[0], so2 = dev.SODevices[1];
            // Entries are "SDID,type,unit or stream or DO type,function". The full list groups the
            // inputs DI, AI, SI ahead of the outputs DO, AO, SO, in list order within each kind.
            Assert.Equal(new[] { line(di, di.UnitName), line(ai, ai.UnitName), line(si, si.StreamType), line(dout, dout.DoType), line(ao, ao.UnitName),
                line(so, so.StreamType), line(so2, so2.StreamType) }, dmps.GetAllSubdeviceInfo(a, ds.DSID, ss.SSID, dev.DID));
            Assert.Equal(new[] { line(di, di.UnitName), line(dout, dout.DoType) }, dmps.GetDIDOSubdeviceInfo(a, ds.DSID, ss.SSID, dev.DID));
            Assert.Equal(new[] { line(ai, ai.UnitName), line(ao, ao.UnitName) }, dmps.GetAIAOSubdeviceInfo(a, ds.DSID, ss.SSID, dev.DID));
            Assert.Equal(new[] { line(si, si.StreamType), line(so, so.StreamType), line(so2, so2.StreamType) }, dmps.GetSISOSubdeviceInfo(a, ds.DSID, ss.SSID, dev.DID));
            Assert.Equal(new IBaseDevice[] { ai, ao }, dmps.GetAIAOSubdevices(a, ds.DSID, ss.SSID, dev.DID));
            // An unknown appid gives an empty list here, but GetDeviceInfo gives null for an
            // unknown SSID.
            Assert.Empty(dmps.GetAllSubdeviceInfo(other, ds.DSID, ss.SSID, dev.DID));
            Assert.Null(dmps.GetDeviceInfo(a, ds.DSID, other));
        }

        [Fact]
        public void AddLoadsThePluginNamedAfterItsDllAndIgnoresOtherFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string lib = typeof(IotDMPs).Assembly.Location, plugin = Path.Combine(dir, "HomePlug.dll");
                // This compiles a plugin at run time against the library, with namespace HomePlug
                // matching the DLL's file name.
                CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new[] { lib }, plugin),
                    "namespace HomePlug { public class MonitorSystem : SmartControlLib.MonitorSystemBase { public MonitorSystem(string f) : base(f) { Description = f; } } }");
                Assert.Empty(built.Errors);
                File.WriteAllText(Path.Combine(dir, "junk.dll"), "not an assembly");

                IotDMPs dmps = new IotDMPs();
                dmps.Add(4, lib);                               // no SmartControlLib.MonitorSystem type
                dmps.Add(4, Path.Combine(dir, "junk.dll"));
                dmps.Add(5, plugin);
                // The library itself and the junk file are rejected without an exception, so only
                // appid 5 is recorded.
                Assert.Equal(new[] { 5 }, dmps.appids);
                IMonitorSystemBase ms = dmps.FindSmartHomeByAppid(5);
                Assert.Equal("HomePlug.MonitorSystem", ms.GetType().FullName);
                // The plugin copies its constructor argument into Description, which shows that
                // Add passed a path built from the appid.
                Assert.EndsWith("iotmonitorset5\\monitorSystem.iot", ms.Description);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (UnauthorizedAccessException) { }   // Windows keeps a loaded DLL locked
            }
        }
    }
}
