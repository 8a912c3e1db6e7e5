/*
 * Exercises the shared-memory object's two message queues, the scene runner that posts to them,
 * and the struct copy into an unmanaged block. Each test instance makes two private queues with
 * unique names and registers the share, along with a channel for app id 7, in a MonitorApps list.
 * Dispose deletes both queues and the scene file. Scene tests save a SceneTask to that file and
 * run TaskExcuteThread.ProcessTask on the test thread. They then drain the notify queue to see
 * exactly what was posted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Messaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SmartControlLib;
using Xunit;

namespace Tests.SmartControlLib
{
    // Needs a RabbitMQ server on localhost (Mono's System.Messaging backend) and, for the scene
    // runner's Application.DoEvents, a display (xvfb-run); test.sh provides both.
    public class MessageQueueTests : IDisposable
    {
        readonly ShareMemory share = new ShareMemory(new Mutex());
        /// <summary>
        /// A unique file name keeps parallel test runs apart.
        /// </summary>
        readonly MonitorApps apps = new MonitorApps(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".apps"), 99);
        readonly string scene = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".task");

        public MessageQueueTests()
        {
            // ShareMemory.Init cannot finish under Mono, so the queues are made here.
            share.mqnotifyfn = @".\Private$\" + Guid.NewGuid().ToString("N") + "Notify";
            MessageQueue.Create(share.mqnotifyfn);
            share.mqmessagefn = @".\Private$\" + Guid.NewGuid().ToString("N") + "Message";
            MessageQueue.Create(share.mqmessagefn);
            // Task items with AppId 7 reach this share's notify queue. An unknown id such as 8
            // sends nothing.
            apps.SmartHomeChannels.Add(new SmartHomeChannel { appid = 7 });
            apps.ShareMemorys.Add(share);
        }

        public void Dispose()
        {
            MessageQueue.Delete(share.mqnotifyfn);
            MessageQueue.Delete(share.mqmessagefn);
            File.Delete(scene);
        }

        /// <summary>
        /// Arguments alternate name, value, name, value, so an even count is needed. An odd count
        /// indexes past the end.
        /// </summary>
        static IotDictionary Dict(params string[] nameValues)
        {
            IotDictionary d = new IotDictionary(SmartHomeChannel.SHFLAG);
            for (int i = 0; i < nameValues.Length; i += 2) d.AddNameValue(nameValues[i], nameValues[i + 1]);
            return d;
        }

        [Fact]
        public void NotifyComesBackFromTheQueueAndAnEmptyQueueGivesNullAfterTheTimeout()
        {
            IotDictionary sent = Dict("cmd", IotMonitorProtocol.STARTAPP, "名字", "值");
            Assert.True(share.AddNotify(sent));
            // Comparing the raw bytes checks the names, their order and the encoding all at once.
            Assert.Equal(sent.GetBytes(), share.GetNotify(2000).GetBytes());
            Stopwatch w = Stopwatch.StartNew();
            Assert.Null(share.GetNotify(300));
            // The lower bound shows the read really waited for its timeout. The wide upper bound
            // allows for a slow server.
            Assert.InRange(w.ElapsedMilliseconds, 250, 5000);
        }

        [Fact]
        public void SceneRunnerSendsOneShactrlPerItem()
        {
            SceneTask task = new SceneTask(SmartHomeChannel.SHFLAG, scene);
            task.Items.Add(new TaskItem { AppId = 7, DSID = 1, SSID = 2, DevieID = 3, SubDevieID = 4, DelayTime = 0, Action = "开启" });
            task.Items.Add(new TaskItem { AppId = 7, DSID = 5, SSID = 6, DevieID = 8, SubDevieID = 9, DelayTime = 0,
                DeviceType = DeviceType.SO, Action = "vol=%%" });
            Assert.True(task.SaveToFile());
            // The trigger's value, 30, is what replaces %% in an item's action.
            IotDictionary trigger = Dict("type", "SI", "value", "30");

            new TaskExcuteThread(scene, apps, false, 0, 0, trigger).ProcessTask();

            string[] keys = { "cmd", "dmid", "dsid", "ssid", "did", "sdid", "type", "act" };
            // Values are joined in the fixed key order.
            Func<IotDictionary, string> render = d => string.Join(",", Array.ConvertAll(keys, d.GetValue));
            // The expected text shows a default item going out as type DO with action "开启" turned
            // into 1. AppId 7 appears as dmid.
            Assert.Equal("505,7,1,2,3,4,DO,1", render(share.GetNotify(2000)));
            // DeviceType.SO is kept, and %% becomes the trigger value 30.
            Assert.Equal("505,7,5,6,8,9,SO,vol=30", render(share.GetNotify(2000)));
            // Exactly one notification per item, and no more.
            Assert.Null(share.GetNotify(300));
        }

        [Fact]
        public void ABodyThatIsNotAByteArrayGivesNull()
        {
            foreach (string fn in new[] { share.mqnotifyfn, share.mqmessagefn })
                new MessageQueue(fn) { Formatter = new BinaryMessageFormatter() }.Send("text");
            Assert.Null(share.GetNotify(2000));
            Assert.Null(share.GetMessage(2000));
        }

        [Fact]
        public void ClearEmptiesBothQueues()
        {
            Assert.True(share.AddNotify(Dict("cmd", IotMonitorProtocol.STARTAPP)));
            Assert.True(share.AddMessage(Dict("cmd", IotMonitorProtocol.STARTAPP)));
            share.ClearNotifyMQ();
            share.ClearMessageMQ();
            Assert.Null(share.GetNotify(300));
            Assert.Null(share.GetMessage(300));
        }

        [Fact]
        public void SceneRunnerIgnoresATriggerOfUnknownType()
        {
            SceneTask task = new SceneTask(SmartHomeChannel.SHFLAG, scene);
            task.Items.Add(new TaskItem { AppId = 7, DeviceType = DeviceType.SO, DelayTime = 0, Action = "vol=%%" });
            Assert.True(task.SaveToFile());

            new TaskExcuteThread(scene, apps, false, 0, 0, Dict("type", "XX", "value", "30")).ProcessTask();

            // With type XX the placeholder is left as it is.
            Assert.Equal("vol=%%", share.GetNotify(2000).GetValue("act"));
        }

        [Fact]
        public void TimedSceneRepeatsEveryPeriodUntilEndTime()
        {
            SceneTask task = new SceneTask(SmartHomeChannel.SHFLAG, scene);
            task.Items.Add(new TaskItem { AppId = 7, DelayTime = 2, Action = "1" });
            Assert.True(task.SaveToFile());
            // The start is counted in seconds since midnight and placed one second ahead, so the
            // first run has not already passed.
            int start = (int)DateTime.Now.TimeOfDay.TotalSeconds + 1;

            // Period 2 s: the item fires at start, start + 2 and start + 4, then EndTime stops the run.
            new TaskExcuteThread(scene, apps, true, start, start + 5).ProcessTask();

            int fired = 0;
            while (share.GetNotify(300) != null) fired++;
            Assert.Equal(3, fired);
        }

        [Fact]
        public void NotifyForAnUnknownAppidSendsNothing()
        {
            apps.NotifyDMPbyAppID(8, Dict("cmd", IotMonitorProtocol.SHACTRL));
            Assert.Null(share.GetNotify(300));
        }

        [Fact]
        public void ChannelRoundTripsThroughTheSharedBlock()
        {
            SmartHomeChannel a = new SmartHomeChannel { appid = 3, PID = 1234, loaded = true, name = "Monitor", serverIP = "127.0.0.1" };
            // The unmanaged block is sized to the struct's marshalled size and zero-filled first.
            // m_ok is set so the conversions will use the block.
            int size = Marshal.SizeOf(a);
            share.m_pwData = Marshal.AllocHGlobal(size);
            Marshal.Copy(new byte[size], 0, share.m_pwData, size);
            share.m_ok = true;
            try
            {
                share.ObjectToShareMemory(a);
                SmartHomeChannel b = (SmartHomeChannel)share.ShareMemoryToObject(new SmartHomeChannel());
                Assert.Equal(a.ToString(), b.ToString());
                Assert.Equal("127.0.0.1", b.serverIP);
            }
            finally
            {
                // Close would unmap the block through kernel32.
                share.m_ok = false;
                Marshal.FreeHGlobal(share.m_pwData);
            }
        }
    }
}
