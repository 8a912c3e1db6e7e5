/*
 * Runs scene tasks on background threads and keeps track of them. TaskExcuteThread loads a
 * SceneTask from its file when constructed and creates, but does not start, a thread over
 * ProcessTask. ProcessTask either runs the items once in order with per-item delays, or, for timed
 * tasks, turns the delays into seconds of the day and fires each item when the clock reaches it,
 * repeating until EndTime when one is given. Each item is sent as an IotDictionary command through
 * MonitorApps.NotifyDMPbyAppID. TaskManager holds the list of these threads, aborts the live ones
 * in CloseAll, and reports whether an untimed task for a file is listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
namespace SmartControlLib
{
    public class TaskManager
    {
        public List<TaskExcuteThread> taskthreads = null;
        public TaskManager()
        {
            taskthreads = new List<TaskExcuteThread>();
        }
        ~TaskManager()
        {
            CloseAll();
        }
        public void CloseAll()
        {
            // Live threads are aborted, finished ones are only removed from the list; the
            // finalizer also calls this.
            for (int i = taskthreads.Count - 1; i >= 0; i--)
            {
                if (taskthreads[i].thread.IsAlive) taskthreads[i].thread.Abort();
            }
            taskthreads.Clear();
        }

        public bool IsTaskRunning(string taskfilename)
        {
            for (int i = taskthreads.Count - 1; i >= 0; i--)
            {
                // Only untimed entries count; a timed thread for the same file does not make this
                // return true.
                if (!taskthreads[i].Timed && taskthreads[i].taskfilename == taskfilename)
                    return true;
            }
            return false;
        }
    }

    public class TaskExcuteThread
    {
        public SceneTask Actions;
        /// <summary>
        /// Reused for every command sent and cleared before each item.
        /// </summary>
        private IotDictionary json;
        /// <summary>
        /// Optional caller parameters; for SO items its "value" entry fills the "%%" slot in
        /// Action.
        /// </summary>
        private IotDictionary parajson;
        public Thread thread;
        public MonitorApps monitorApps;
        public string taskfilename;
        public bool Timed = false;                        //启用时间段
        int StartTime = 0;
        int EndTime = 0;
        /// <summary>
        /// The second of the day the timed loop is currently checking against item times.
        /// </summary>
        int tStartTime = 0;

        public TaskExcuteThread(string _taskfilename, MonitorApps _monitorApps,bool Timed = false ,int StartTime = 0,int EndTime = 0, IotDictionary _json = null)
        {
            this.parajson = _json;
            this.Timed = Timed;
            this.monitorApps = _monitorApps;
            this.taskfilename = _taskfilename;
            this.StartTime = StartTime;
            this.EndTime = EndTime;
            json = new IotDictionary(SmartHomeChannel.SHFLAG);
            // Items are loaded from the task file here, and the Timed flag passed on is what
            // ProcessTask later checks.
            Actions = new SceneTask(SmartHomeChannel.SHFLAG, this.taskfilename, this.Timed, this.StartTime);
            // The thread is only created; a caller has to call Start for the task to run.
            thread = new Thread(ProcessTask);
        }
        ~TaskExcuteThread()
        {
            Actions.Items.Clear();
            json.Clear();
        }

        public void ProcessTask()
        {
            // An empty or unreadable task file ends the thread at once.
            if (Actions.Items.Count == 0)
                return;
            if(Actions.Timed)
                ExecuteTimedTask();
            else
                ExecuteNotimedTask();
        }

        void ExecuteTimedTask()
        {
            // Seconds since midnight, from 0 to 86399.
            tStartTime = (int)DateTime.Now.TimeOfDay.TotalSeconds;
            // Each item is rescheduled to StartTime plus the sum of the delays before it; with
            // StartTime 3600 and delays 5, 10, 20 the items fire at 3600, 3605 and 3615, and
            // tDelayTime ends as 35.
            int tDelayTime = Actions.Items[0].DelayTime;
            Actions.Items[0].DelayTime = StartTime;
            for (int i = 1; i < Actions.Items.Count; i++)
            {
                tDelayTime += Actions.Items[i].DelayTime;
                Actions.Items[i].DelayTime = StartTime + tDelayTime - Actions.Items[i].DelayTime;
            }

            // One full cycle of the sequence, used as the repeat period; anything below 2 seconds
            // is raised to 2.
            int SleepTime = tDelayTime;
            if (SleepTime < 2)
                SleepTime = 2;

            int OldtStartTime = -1;
            while (true)
            {
                bool bNextTime = false;
                // Items are only scanned when the checked second has changed, so none fires twice
                // in the same second.
                if (OldtStartTime != tStartTime)
                {
                    OldtStartTime = tStartTime;
                    for (int i = 0; i < Actions.Items.Count; i++)
                    {
                        if (Actions.Items[i].DelayTime == tStartTime)
                        {
                            TaskItem item = Actions.Items[i];
                            ExecuteOneTaskItem(item);
                            // A short pause with DoEvents between sends; each send comes from
                            // ExecuteOneTaskItem.
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }
                        // Once EndTime is set and reached, the scan and then the outer loop stop.
                        if ((EndTime > 0) && (tStartTime >= EndTime))
                            bNextTime = true;
                        if(bNextTime)
                            break;
                    }
                }
                Thread.Sleep(200);
                if (bNextTime)
                {
                    break;
                }
                // If the clock has moved more than one second ahead, only one second is added per
                // pass, so no scheduled second is skipped; for example, checking 3605 with the
                // clock at 3608 goes on to 3606, 3607, 3608 in turn.
                int midt = (int)DateTime.Now.TimeOfDay.TotalSeconds;
                if ((midt - tStartTime > 1))
                    tStartTime++;
                else
                    tStartTime = midt;

                // After the last item's time passes, a task without an end time finishes;
                // otherwise the whole schedule shifts forward by whole periods.
                if (tStartTime > Actions.Items[Actions.Items.Count - 1].DelayTime)
                {
                    if (EndTime == 0)
                    {
                        break;
                    }
                    else
                    {
                        // The first item moves to the first period boundary at or after the current
                        // second: with first 3600, period 35 and the clock at 3616, t = 1, so
                        // everything shifts by 35 seconds and the next run starts at 3635.
                        int t = (tStartTime - Actions.Items[0].DelayTime + SleepTime - 1)/SleepTime;
                        for (int i = 0; i < Actions.Items.Count; i++)
                            Actions.Items[i].DelayTime += SleepTime * t;
                    }
                }
            }
            Thread.Sleep(200);
        }

        void ExecuteNotimedTask()
        {
            // Items run strictly in list order, each one before its own delay.
            for (int i = 0; i < Actions.Items.Count; i++)
            {
                TaskItem item = Actions.Items[i];
                ExecuteOneTaskItem(item);
                Thread.Sleep(100);
                Application.DoEvents();
                if (item.DelayTime > 0)
                {
                    // The delay counts one-second sleeps, each followed by DoEvents; zero or a
                    // negative value means no wait.
                    for (int k = 0; k < item.DelayTime; k++)
                    {
                        Thread.Sleep(1000);
                        Application.DoEvents();
                    }
                }
            }
        }
        void ExecuteOneTaskItem(TaskItem item)
        {
            // Clears the previous item's entries so none of them carry over into this command.
            json.Clear();
            json.AddNameValue("cmd", IotMonitorProtocol.SHACTRL);
            int appid = (int)item.AppId;
            // The application id is sent as "dmid" and also picks the target in NotifyDMPbyAppID.
            json.AddNameValue("dmid", appid.ToString());
            json.AddNameValue("dsid", item.DSID.ToString());
            json.AddNameValue("ssid", item.SSID.ToString());
            json.AddNameValue("did", item.DevieID.ToString());
            json.AddNameValue("sdid", item.SubDevieID.ToString());
            json.AddNameValue("type", item.DeviceType.ToString());
            if (item.DeviceType == DeviceType.DO)
            {
                // Either of the two texts compared here is sent as "1"; any other action text is
                // passed on unchanged.
                if ((item.Action == "开启") || (item.Action == "1"))
                    json.AddNameValue("act", "1");
                else
                    json.AddNameValue("act", item.Action);
            }
            else if (item.DeviceType == DeviceType.SO)
            {
                // The parameter value stays empty unless parajson has a "type" that parses as SI
                // or SO and a "value" entry.
                string value = "";
                if (parajson != null)
                {
                    string type = parajson.GetValue("type");
                    if (type != null)
                    {
                        // An unknown type name gives no parameter value.
                        DeviceType Type;
                        if (Enum.TryParse(type, out Type) && (Type == DeviceType.SI || Type == DeviceType.SO))
                        {
                            byte[] bytes = parajson.GetValueArray("value");
                            if (bytes != null)
                                value = Encoding.UTF8.GetString(bytes);
                        }
                    }
                }
                // When the action does not already contain the value, "%%" is replaced with it:
                // Action "set %%" with value "42" sends "set 42"; an empty value is always
                // contained, so the action is sent as written.
                if (!item.Action.Contains(value))
                {
                    value = item.Action.Replace("%%", value);
                    json.AddNameValue("act", value);
                }
                else
                    json.AddNameValue("act", item.Action);
            }
            else
            {
                json.AddNameValue("act", item.Action);
            }
            // The same json instance is passed every time and is cleared again before the next
            // item.
            monitorApps.NotifyDMPbyAppID(appid, json);
        }
    }
}
