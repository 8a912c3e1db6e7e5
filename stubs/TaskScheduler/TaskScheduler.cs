// Stand-in for the Windows Task Scheduler 2.0 COM interop (namespace TaskScheduler, taskschd.dll), which
// cannot be referenced when building on Linux. Holds only what GartaTia's auto-run setting calls; the
// interop's interfaces are plain classes here. Registered tasks are kept in memory for the process, so
// register, list and delete work; nothing is run at logon.
using System.Collections.Generic;

namespace TaskScheduler
{
    public enum _TASK_ENUM_FLAGS { TASK_ENUM_HIDDEN = 1 }
    public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_HIGHEST = 1 }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_LOGON = 9 }
    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
    public enum _TASK_CREATION { TASK_CREATE = 2 }
    public enum _TASK_LOGON_TYPE { TASK_LOGON_INTERACTIVE_TOKEN = 3 }

    public class TaskSchedulerClass
    {
        static readonly ITaskFolder root = new ITaskFolder();

        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        public ITaskFolder GetFolder(string path)
        {
            return root;
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new ITaskDefinition();
        }
    }

    public class ITaskFolder
    {
        readonly List<IRegisteredTask> tasks = new List<IRegisteredTask>();

        /// <summary>
        /// Flags are ignored, so hidden tasks are listed too. The Task Scheduler leaves hidden
        /// tasks out unless TASK_ENUM_HIDDEN is given.
        /// </summary>
        public IRegisteredTaskCollection GetTasks(int flags)
        {
            return new IRegisteredTaskCollection(tasks.ToArray());
        }

        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags,
            object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            // The definition and flags are ignored, and a task with the same path is replaced. The
            // Task Scheduler keeps the definition and, when asked only to create, fails on an
            // existing task.
            DeleteTask(path, 0);
            IRegisteredTask task = new IRegisteredTask { Name = path };
            tasks.Add(task);
            return task;
        }

        public void DeleteTask(string name, int flags)
        {
            tasks.RemoveAll(t => t.Name == name);
        }
    }

    public class IRegisteredTaskCollection
    {
        readonly IRegisteredTask[] tasks;

        public IRegisteredTaskCollection(IRegisteredTask[] tasks)
        {
            this.tasks = tasks;
        }

        public int Count
        {
            get { return tasks.Length; }
        }

        /// <summary>1-based, as in the COM collection.</summary>
        public IRegisteredTask this[int index]
        {
            get { return tasks[index - 1]; }
        }
    }

    public class IRegisteredTask
    {
        public string Name { get; set; }
    }

    public class ITaskDefinition
    {
        public IRegistrationInfo RegistrationInfo = new IRegistrationInfo();
        public IPrincipal Principal = new IPrincipal();
        public ITriggerCollection Triggers = new ITriggerCollection();
        public IActionCollection Actions = new IActionCollection();
        public ITaskSettings Settings = new ITaskSettings();
    }

    public class IRegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class IPrincipal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public class ITriggerCollection
    {
        public ILogonTrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            return new ILogonTrigger();
        }
    }

    public class ILogonTrigger
    {
        public bool Enabled { get; set; }
    }

    public class IActionCollection
    {
        public IExecAction Create(_TASK_ACTION_TYPE type)
        {
            return new IExecAction();
        }
    }

    public class IExecAction
    {
        public string Path { get; set; }
    }

    public class ITaskSettings
    {
        public string ExecutionTimeLimit { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool AllowDemandStart { get; set; }
    }
}
