using System;
using System.Collections.Generic;
using CommTools;
using LordeTia;
using NAudio.Wave.SampleProviders;
using SmartControlLib;
using FadeInOutSampleProvider = LordeTia.FadeInOutSampleProvider;

namespace Examples
{
    /// <summary>
    /// One short use of each library. Usage: Examples.exe FILE
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // CommTools: time strings and the masked fingerprint of a file ("0" when it cannot be read).
            int ms = DateWeekTool.HHMMSSmmmStringToMs("1:02:03.5");
            Console.WriteLine("1:02:03.5 = {0} ms = {1}", ms, DateWeekTool.MsToTimeStringHHMMSSmmm(ms));
            if (args.Length > 0)
                Console.WriteLine("fingerprint of {0}: {1}", args[0], MD5Hash.GetMD5HashFromFile(args[0]));

            // SmartControlLib: monitor system -> device system -> subsystem -> device with a DO and an AI point,
            // sent as bytes inside an IotDictionary and decoded again.
            MonitorSystemBase monitor = new MonitorSystemBase("") { DMID = 1, Description = "家" };
            IDeviceSystemBase deviceSystem = monitor.NewDeviceSystem();
            deviceSystem.DSID = 2;
            deviceSystem.Description = "客厅";
            monitor.DeviceSystems.Add(deviceSystem);
            ISubDeviceSystemBase subSystem = deviceSystem.NewSubDeviceSystem();
            subSystem.SSID = 3;
            subSystem.Description = "网关";
            deviceSystem.SubDeviceSystems.Add(subSystem);
            IDevice device = subSystem.NewDevice();
            device.DID = 4;
            device.DeviceName = "空调";
            subSystem.Devices.Add(device);
            IDeviceDO power = device.NewDeviceDO();
            power.SDID = 1;
            power.UnitName = "电源";
            device.DODevices.Add(power);
            IDeviceAI temperature = device.NewDeviceAI();
            temperature.SDID = 2;
            temperature.UnitName = "℃";
            temperature.DotPlace = 1;
            temperature.AiValue = 23.5;
            device.AIDevices.Add(temperature);

            IotDictionary message = new IotDictionary(SmartHomeChannel.SHFLAG);
            message.AddNameValue("monitor", monitor.GetBytes());
            IotDictionary received = IotDictionary.ConvertBytesToIotDictionary(message.GetBytes(), SmartHomeChannel.SHFLAG);
            IMonitorSystemBase decoded = new MonitorSystemBase("");
            decoded.ReadFromBuffer(received.GetValueArray("monitor"));
            Console.WriteLine(decoded);
            foreach (IDeviceSystemBase ds in decoded.DeviceSystems)
            {
                Console.WriteLine("  " + ds);
                foreach (ISubDeviceSystemBase ss in ds.SubDeviceSystems)
                {
                    Console.WriteLine("    " + ss);
                    foreach (IDevice d in ss.Devices)
                        Console.WriteLine("      {0}: DO {1}, AI {2}", d, d.GetState(DeviceType.DO), d.GetState(DeviceType.AI));
                }
            }

            // LordeTia: program sections sorted by start time, and a fade-in over a generated signal.
            // AudioPlayer itself needs Windows audio output and System.Speech, so it is not used here.
            List<JMSect> sections = new List<JMSect> { new JMSect(3600, 2), new JMSect(600, 1), new JMSect(1800, 3) };
            sections.Sort();
            Console.WriteLine("sections: " + string.Join("; ", sections));
            SignalGenerator tone = new SignalGenerator(8000, 1) { Frequency = 440, Gain = 0.5 };
            FadeInOutSampleProvider fade = new FadeInOutSampleProvider(tone, true);
            fade.BeginFadeTo(100, 1f);
            fade.Read(new float[800], 0, 800);
            Console.WriteLine("gain after 100 ms fade-in: {0}", fade.currentAmplifyFactor);
        }
    }
}
