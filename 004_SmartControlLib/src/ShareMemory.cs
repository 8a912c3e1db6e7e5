/*
 * Shares data between processes on Windows in two ways. ShareMemory maps a named block of shared
 * memory that holds one marshaled structure, copied in and out under a mutex. It also sets up two
 * local private message queues, one ending in "Notify" and one in "Message", that carry byte
 * arrays decoded into IotDictionary objects. MonitorApps keeps one SmartHomeChannel and one
 * ShareMemory per appid in two lists that share the same index, builds the named mutexes each pair
 * needs, loads and saves channel settings in a binary file, and sends notifications with retries.
 * ShareMemory.Init must succeed (m_ok true) before any structure copy, and the queues exist only
 * once Init has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Messaging;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace SmartControlLib
{
    /// <summary>
    /// Each instance owns one mapped view, named by the string given to Init. `mutex` guards the
    /// structure copies and the Notify queue, and `mutexshare` guards the Message queue.
    /// </summary>
    public class ShareMemory
    {
        /// <summary>
        /// Init passes FILE_MAP_ALL_ACCESS to OpenFileMapping, INVALID_HANDLE_VALUE with
        /// PAGE_READWRITE to CreateFileMapping, and FILE_MAP_WRITE to MapViewOfFile.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;
        private const int FILE_MAP_COPY = 1;
        private const int FILE_MAP_WRITE = 2;
        private const int FILE_MAP_READ = 4;
        private const int FILE_MAP_ALL_ACCESS = 6;
        private const int PAGE_READONLY = 2;
        private const int PAGE_READWRITE = 4;
        private const int PAGE_WRITECOPY = 8;
        private const int PAGE_EXECUTE = 16;
        private const int PAGE_EXECUTE_READ = 32;
        private const int PAGE_EXECUTE_READWRITE = 64;
        private const int SEC_COMMIT = 134217728;
        private const int SEC_IMAGE = 16777216;
        private const int SEC_NOCACHE = 268435456;
        private const int SEC_RESERVE = 67108864;
        private const int INVALID_HANDLE_VALUE = -1;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);
        /// <summary>
        /// hFile is declared as int so INVALID_HANDLE_VALUE (-1) can be passed directly, which asks
        /// Windows for a section backed by the paging file rather than by a disk file.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFileMapping(int hFile, IntPtr lpAttributes, uint flProtect,
        uint dwMaxSizeHi, uint dwMaxSizeLow, string lpName);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(int dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)]bool bInheritHandle, string lpName);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMapping, uint dwDesiredAccess,
        uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool UnmapViewOfFile(IntPtr pvBaseAddress);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);


        [DllImport("kernel32")]
        public static extern int GetLastError();
        /// <summary>
        /// Both fields may point to the same Mutex: the one-argument constructor, and a null third
        /// argument to the other constructor, give Notify and Message traffic one shared lock.
        /// </summary>
        Mutex mutex;
        Mutex mutexshare;
        public MessageQueue MQNotify;
        public MessageQueue MQMessage;
        /// <summary>
        /// The MAXITEMS setter enforces a range, but this public field can be written directly and
        /// starts at 0.
        /// </summary>
        public int MaxCount;//最大消息数量
        public int MAXITEMS
        {
            get
            {
                return MaxCount;
            }
            set
            {
                // Values outside 10..1000 are ignored and the old value stays: setting 5 or 2000
                // leaves MaxCount unchanged.
                if (value >= 10 && value <= 1000) MaxCount = value;
            }
        }
        public event OnProcessJson OnNotifyDataReceived;
        public event OnProcessJson OnMessageDataReceived;

        IntPtr m_hSharedMemoryFile = IntPtr.Zero;
        Int64 m_MemSize = 0L;
        /// <summary>
        /// Base address of the mapped view, meaningful only while m_ok is true.
        /// </summary>
        public IntPtr m_pwData = IntPtr.Zero;
        public bool m_ok = false;
        public int tag = 0;
        /// <summary>
        /// Passed to IotDictionary.ConvertBytesToIotDictionary for every message this instance
        /// decodes; the three-argument constructor replaces the default.
        /// </summary>
        public int flag = 0x5a5a5a5a;
        /// <summary>
        /// While true, each ReceiveCompleted handler starts the next BeginReceive after handling a
        /// message.
        /// </summary>
        public bool bAsynReceiveNotify = false;
        public bool bAsynReceiveMessage = false;

        public string mqnotifyfn = "";
        public string mqmessagefn = "";
        /// <summary>
        /// The data events fire only while these are true; Init resets both to false, so a caller
        /// must set them after Init to get events.
        /// </summary>
        public bool bProcessNotify = false;
        public bool bProcessMessage = false;
        public ShareMemory(Mutex mutex)
        {
            this.mutex = mutex;
            mutexshare = mutex;
        }
        public ShareMemory(Mutex mutex,int flag,Mutex mutexshare=null)
        {
            this.mutex = mutex;
            this.flag = flag;
            this.mutexshare = mutexshare;
            if (mutexshare == null) this.mutexshare = mutex;
        }
        ~ShareMemory()
        {
            Close();
        }

        /// <summary>
        /// Returns 0 when mapped, 1 when the mapping could be neither opened nor created, 2 when
        /// the view could not be mapped (the handle is closed), and 3 when strName is empty. Queue
        /// setup runs before the name check, so even a return of 3 leaves both queues opened with
        /// handlers attached.
        /// </summary>
        public int Init(string strName, Int64 longSize)
        {
            bAsynReceiveNotify = true;
            bAsynReceiveMessage=true;
            // Clamps the size to 8 MiB: 0, a negative value or 9,000,000 all become 0x800000
            // (8,388,608), while 4096 stays 4096. This also keeps the value within the 32-bit low
            // word passed below.
            if (longSize <= 0 || longSize > 0x800000) longSize = 0x800000;
            m_MemSize = longSize;
            // A relative private-queue path on the local machine, such as ".\Private$\" + "Room" +
            // "Notify" for strName "Room".
            mqnotifyfn = @".\Private$\" + strName + "Notify";
            if (!MessageQueue.Exists(mqnotifyfn))
            {
                MQNotify = MessageQueue.Create(mqnotifyfn);
                MQNotify.SetPermissions("Administrators", MessageQueueAccessRights.FullControl);
            }
            else
            {
                MQNotify = new MessageQueue(mqnotifyfn);
                // An existing queue is purged, so messages left over from an earlier run are
                // dropped before this instance starts reading.
                MQNotify.Purge();
            }
            MQNotify.Label = mqnotifyfn;
            MQNotify.Formatter = new BinaryMessageFormatter();
            MQNotify.ReceiveCompleted += new ReceiveCompletedEventHandler(MQNotify_ReceiveCompleted);
            bProcessNotify = false;

            mqmessagefn = @".\Private$\" + strName + "Message";
            if (!MessageQueue.Exists(mqmessagefn))
            {
                MQMessage = MessageQueue.Create(mqmessagefn);                
                MQMessage.SetPermissions("Administrators", MessageQueueAccessRights.FullControl);
            }
            else
            {
                MQMessage = new MessageQueue(mqmessagefn);
                MQMessage.Purge();

            }
            MQMessage.Formatter = new BinaryMessageFormatter();
            MQMessage.Label = mqmessagefn;
            MQMessage.ReceiveCompleted += new ReceiveCompletedEventHandler(MQMessage_ReceiveCompleted);
            bProcessMessage = false;
            if (strName.Length > 0)
            {
                // Opening first lets a second process attach to a block that another process has
                // already created under the same name; creation is tried only when the open fails.
                m_hSharedMemoryFile = OpenFileMapping(FILE_MAP_ALL_ACCESS,false,strName);
                if (m_hSharedMemoryFile == IntPtr.Zero)
                {
                    {
                        m_hSharedMemoryFile = CreateFileMapping(INVALID_HANDLE_VALUE,
                        IntPtr.Zero, PAGE_READWRITE,
                        0, (UInt32)longSize, strName);
                    }
                }
                if (m_hSharedMemoryFile == IntPtr.Zero)
                {
                    return 1;
                }

                // Maps the whole block from offset 0 for writing; StructureToPtr and
                // PtrToStructure later go through this single view.
                m_pwData = MapViewOfFile(m_hSharedMemoryFile,
                FILE_MAP_WRITE, 0, 0, (UInt32)longSize);
                if (m_pwData == IntPtr.Zero)
                {
                    m_ok = false;
                    CloseHandle(m_hSharedMemoryFile);//关闭共享文件句柄
                    return 2;
                }
                m_ok = true;
                return 0;
            }
            else
            {
                return 3;
            }

        }

        /// <summary>
        /// Ends the pending asynchronous receive, parses the byte array out of the body and decodes
        /// it with `flag`. The event is raised only when there is a subscriber and bProcessMessage
        /// is set. An exception is written to the console and skips the BeginReceive, so no further
        /// asynchronous receive is started from this handler.
        /// </summary>
        private void MQMessage_ReceiveCompleted(object sender, ReceiveCompletedEventArgs e)
        {
            try
            {
                MessageQueue mqmessage = (MessageQueue)sender;
                if (mqmessage == null) return;
                System.Messaging.Message m = mqmessage.EndReceive(e.AsyncResult);
                mqmessage.Formatter = new BinaryMessageFormatter();
                IotDictionary dic = IotDictionary.ConvertBytesToIotDictionary(ReadByteArrayBody(e.Message), flag);
                if (OnMessageDataReceived != null && bProcessMessage)
                {
                    OnMessageDataReceived(dic);
                }
                if (bAsynReceiveMessage) mqmessage.BeginReceive();
            }
            catch (System.Exception ex)
            {
                Console.Write(ex.Message);

            }
        }

        /// <summary>
        /// Same flow as the Message handler, but for the Notify queue, gated by bProcessNotify and
        /// re-armed by bAsynReceiveNotify.
        /// </summary>
        private void MQNotify_ReceiveCompleted(object sender, ReceiveCompletedEventArgs e)
        {
            try
            {
                MessageQueue mqnotify = (MessageQueue)sender;
                if (mqnotify == null) return;
                System.Messaging.Message m = mqnotify.EndReceive(e.AsyncResult);
                mqnotify.Formatter = new BinaryMessageFormatter();
                IotDictionary dic = IotDictionary.ConvertBytesToIotDictionary(ReadByteArrayBody(e.Message),flag);
                if (OnNotifyDataReceived != null && bProcessNotify)
                {
                    OnNotifyDataReceived(dic);
                }
                if(bAsynReceiveNotify) mqnotify.BeginReceive();
            }
            catch (System.Exception ex)
            {
                Console.Write(ex.Message);
            }
        }



        /// <summary>
        /// Only releases the view and handle when Init fully succeeded, and only once.
        /// </summary>
        public void Close()
        {
            if (m_ok)
            {
                // Clearing the flag first also makes ObjectToShareMemory and ShareMemoryToObject
                // stop touching m_pwData after Close.
                m_ok = false;
                UnmapViewOfFile(m_pwData);
                CloseHandle(m_hSharedMemoryFile);//关闭共享文件句柄
            }
        }
        /// <summary>
        /// After deletion the Exists checks make AddNotify return false and GetNotify return null
        /// until the queue is created again, for example by Init.
        /// </summary>
        public void DeleteNotifyMQ()
        {
            if (MessageQueue.Exists(mqnotifyfn))
            {
                MessageQueue.Delete(mqnotifyfn);
            }
        }
        public void DeleteMessageMQ()
        {
            if (MessageQueue.Exists(mqmessagefn))
            {
                MessageQueue.Delete(mqmessagefn);
            }
        }
        /// <summary>
        /// Purges through the MQNotify instance currently held, and only when the queue still
        /// exists.
        /// </summary>
        public void ClearNotifyMQ()
        {
            if (MessageQueue.Exists(mqnotifyfn))
            {
                MQNotify.Purge();
            }
        }
        public void ClearMessageMQ()
        {
            if (MessageQueue.Exists(mqmessagefn))
            {
                MQMessage.Purge();
            }
        }
        /// <summary>
        /// Copies the structure's marshaled layout into the start of the view while holding
        /// `mutex`; nothing happens when the view is not mapped. The marshaled size must fit in the
        /// mapped block, which AddOneSmartHome sizes with Marshal.SizeOf.
        /// </summary>
        public void ObjectToShareMemory(Object struncture)
        {
            if (m_ok)
            {
                mutex.WaitOne();
                Marshal.StructureToPtr(struncture, m_pwData, true);
                mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// The argument is used only for its runtime type. The result is a fresh object built from
        /// the bytes currently in the view, or null when nothing is mapped.
        /// </summary>
        public Object ShareMemoryToObject(Object structure)
        {
            if (m_ok)
            {
                mutex.WaitOne();
                Object ob = Marshal.PtrToStructure(m_pwData, structure.GetType());
                mutex.ReleaseMutex();
                return ob;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false when the queue no longer exists or the send throws. The formatter writes
        /// the byte array into the message body before the lock is taken, so only the Send runs
        /// under mutexshare.
        /// </summary>
        public bool AddMessage(byte[] msg)
        {
            if (!MessageQueue.Exists(mqmessagefn)) return false;
            MQMessage = new MessageQueue( mqmessagefn);
            System.Messaging.Message m = new System.Messaging.Message();
            MQMessage.Formatter = new BinaryMessageFormatter();
            MQMessage.Formatter.Write(m, msg);
            try
            {
                mutexshare.WaitOne();
                MQMessage.Send(m);
                mutexshare.ReleaseMutex();
                return true;
            }
            catch
            {
                // Releases the lock taken in the try block so a failed Send does not leave
                // mutexshare held.
                mutexshare.ReleaseMutex();
                return false;
            }
        }
        /// <summary>
        /// Serializes the dictionary with GetBytes; a null dictionary returns false without
        /// touching the queue.
        /// </summary>
        public bool AddMessage(IotDictionary msg)//发自线程,用于向app发送信息(控件)
        {
            if (msg==null) return false;
            return AddMessage(msg.GetBytes());
        }
        /// <summary>
        /// Waits at most `ms` milliseconds (5 by default) for one Message item.
        /// </summary>
        public IotDictionary GetMessage(int ms=5)
        {
            if (!MessageQueue.Exists(mqmessagefn)) return null;
            MQMessage = new MessageQueue(mqmessagefn);
            MQMessage.Formatter = new BinaryMessageFormatter();
            try
            {
                mutexshare.WaitOne();
                System.Messaging.Message m;
                // The finally block releases mutexshare as soon as Receive returns or throws, so
                // decoding happens outside the lock. A Receive that times out throws
                // MessageQueueException, which the outer catch turns into null.
                try { m = MQMessage.Receive(new TimeSpan(0,0,0,0,ms)); }
                finally { mutexshare.ReleaseMutex(); }
                if (m == null) return null;
                // A body that is not a single byte array also throws and yields null.
                return IotDictionary.ConvertBytesToIotDictionary(ReadByteArrayBody(m), flag);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Uses the same mutex that guards the structure copies, while Message traffic uses
        /// mutexshare.
        /// </summary>
        public bool AddNotify(byte[] msg)//用于向app发送命令(外部应用)
        {
            if (!MessageQueue.Exists(mqnotifyfn)) return false;
            MQNotify = new MessageQueue(mqnotifyfn);
            System.Messaging.Message m = new System.Messaging.Message();
            MQNotify.Formatter = new BinaryMessageFormatter();
            MQNotify.Formatter.Write(m, msg);
            try
            {
                mutex.WaitOne();
                MQNotify.Send(m);
                mutex.ReleaseMutex();
                return true;
            }
            catch
            {
                mutex.ReleaseMutex();
                return false;
            }
        }
        public bool AddNotify(IotDictionary msg)
        {
            if (msg == null) return false;
            return AddNotify(msg.GetBytes());
        }
        /// <summary>
        /// Same pattern as GetMessage, but for the Notify queue and under `mutex`.
        /// </summary>
        public IotDictionary GetNotify(int ms = 5)
        {
            if (!MessageQueue.Exists(mqnotifyfn)) return null;
            MQNotify = new MessageQueue(mqnotifyfn);
            MQNotify.Formatter = new BinaryMessageFormatter();
            try
            {
                mutex.WaitOne();
                System.Messaging.Message m;
                try { m = MQNotify.Receive(new TimeSpan(0, 0, 0, 0, ms)); }
                finally { mutex.ReleaseMutex(); }
                if (m == null) return null;
                return IotDictionary.ConvertBytesToIotDictionary(ReadByteArrayBody(m), flag);
            }
            catch
            {
                return null;
            }

        }
        // Reads a body written by BinaryMessageFormatter for a byte[] (header record followed by a single byte array record).
        private static byte[] ReadByteArrayBody(System.Messaging.Message m)
        {
            // The body stream is rewound because a formatter may already have read from it.
            Stream s = m.BodyStream;
            s.Position = 0;
            BinaryReader r = new BinaryReader(s);
            // Each check throws InvalidDataException. The first byte must be 0, 16 header bytes
            // are skipped, the next byte must be 15, and an Int32 is skipped before the length.
            if (r.ReadByte() != 0) throw new InvalidDataException();
            r.ReadBytes(16);
            if (r.ReadByte() != 15) throw new InvalidDataException();
            r.ReadInt32();
            int len = r.ReadInt32();
            // The length must be non-negative and no larger than what remains: a declared length
            // of 10 with only 6 bytes left after the type byte 2 is rejected.
            if (r.ReadByte() != 2 || len < 0 || len > s.Length - s.Position) throw new InvalidDataException();
            byte[] data = r.ReadBytes(len);
            if (data.Length != len) throw new InvalidDataException();
            return data;
        }
        /// <summary>
        /// Returns true with `mutex` set to an opened or newly created named mutex. Returns false
        /// when this call lost a creation race or could not rewrite the ACL of a mutex it was
        /// denied.
        /// </summary>
        public static bool CreateMutex(string mutexName, ref Mutex mutex)
        {
            bool doesNotExist = false;
            bool unauthorized = false;
            bool mutexWasCreated = false;
            try
            {
                // Attempt to open the mutex.
                mutex = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // The mutex does not exist.
                doesNotExist = true;
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists, but the user doesn't have the right to open it.
                unauthorized = true;
            }
            // Creation happens only when no mutex of this name exists. The Deny rule makes a later
            // OpenExisting by the same user, which asks for Synchronize and Modify, fail with
            // UnauthorizedAccessException, which routes that caller into the branch below.
            if (doesNotExist)
            {
                // The first process must create the mutex with the desired access rights in order for
                // and the initially owned state to be false in order for the mutex to be acquired.
                string Domain = Environment.UserDomainName;
                string User = Environment.UserName;

                MutexSecurity mutexSecurity = new MutexSecurity();
                MutexAccessRule rule;

                // Deny the ability to use the mutex.
                rule = new MutexAccessRule(Domain + @"\" + User, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Deny);
                mutexSecurity.AddAccessRule(rule);
                // Allow only the ability to read and change the security information for the
                // specified mutex.
                rule = new MutexAccessRule(Domain + @"\" + User, MutexRights.ReadPermissions | MutexRights.ChangePermissions, AccessControlType.Allow);
                mutexSecurity.AddAccessRule(rule);

                // The creator owns the mutex from creation until ReleaseMutex, so no other process
                // can enter the lock while the ACL is being applied.
                mutex = new Mutex(true, mutexName, out mutexWasCreated, mutexSecurity);
                // This should not happen, but if some other process created the
                // mutex just before this one, letting the owned parameter
                // default to true can be problematic. It could lead to a state where
                // no process own the mutex, which defeats the purpose of the mechanism.
                if (!mutexWasCreated)
                {
                    return false;
                }
                mutex.ReleaseMutex();
            }
            else if (unauthorized)
            {
                // If another process created the mutex, only to gain control over its ACL,
                // the new process will not have write access, only access to read the mutex
                // security descriptor - this allows the security descriptor to be modified.
                try
                {
                    // Open a new handle.
                    mutex = Mutex.OpenExisting(mutexName, MutexRights.ReadPermissions | MutexRights.ChangePermissions);

                    // Modify the ACL.
                    // WARNING: Because the CreateMutex function is non-atomic, and the
                    // existing mutex has an ACL controlling entrance to the critical section,
                    // you cannot easily add a Deny ACE to the existing mutex, as this may deny
                    // the creation of new mutex handles (because of the process acquiring the
                    // mutex before changing ACLs). The overall security in place in the scope
                    // of this synchronization script can be considered reasonable, the script
                    // will work best if it is run with elevated privileges.

                    MutexSecurity mutexSecurity = mutex.GetAccessControl();

                    string Domain = Environment.UserDomainName;
                    string User = Environment.UserName;

                    MutexAccessRule rule;
                    // Removes the Deny rule added by the creating process and grants Synchronize
                    // and Modify instead, so the OpenExisting that follows can succeed.
                    rule = new MutexAccessRule(Domain + @"\" + User, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Deny);
                    mutexSecurity.RemoveAccessRule(rule);
                    rule = new MutexAccessRule(Domain + @"\" + User, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
                    mutexSecurity.AddAccessRule(rule);

                    mutex.SetAccessControl(mutexSecurity);

                    // Get a new handle with the desired rights.
                    mutex = Mutex.OpenExisting(mutexName);
                }
                catch (System.UnauthorizedAccessException)
                { return false; }
            }

            // Also reached when the first OpenExisting succeeded, with `mutex` already holding
            // that handle.
            return true;
        }

    }

    public class Win32Api
    {
        public const Int32 USER = 0x400;
        /// <summary>
        /// Shp->DMP Message
        /// </summary>
        public const Int32 SHPMSG = USER + 101;

        [DllImport("user32.dll")]
        public static extern void PostMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

    }
    /// <summary>
    /// Two lists share positions: SmartHomeChannels[i] always pairs with ShareMemorys[i], so every
    /// add, remove and move below changes both at the same index.
    /// </summary>
    public class MonitorApps
    {
        public string Filename;
        public List<SmartHomeChannel> SmartHomeChannels { get; set; }
        public List<ShareMemory> ShareMemorys { get; set; }
        public int Maxsmarthomes = 99;
        /// <summary>
        /// Loads saved channels at construction; a missing file leaves both lists empty.
        /// </summary>
        public MonitorApps(string _Filename,  int MaxApp)
        {
            Filename = _Filename;
            Maxsmarthomes = MaxApp;
            SmartHomeChannels = new List<SmartHomeChannel>();
            ShareMemorys = new List<ShareMemory>();
            LoadFromFile();
        }
        ~MonitorApps()
        {
            Close();
        }
        /// <summary>
        /// Only drops the list references; each ShareMemory releases its view through its own Close
        /// or finalizer, not here.
        /// </summary>
        public void Close()
        {
            SmartHomeChannels.Clear();
            ShareMemorys.Clear();
            GC.Collect();
        }
        /// <summary>
        /// Returns the ShareMemory at the same position as the first channel with this appid, or
        /// null.
        /// </summary>
        public ShareMemory FindShareMemory(int appid)
        {
            for (int i = 0; i < SmartHomeChannels.Count; i++)
            {
                if (SmartHomeChannels[i].appid == appid)
                    return ShareMemorys[i];
            }
            return null;
        }
        /// <summary>
        /// Moves the item at s so it ends up in front of the item that was at e. For [A,B,C,D,E]
        /// with s=1 and e=4, B is removed and inserted at 3, giving [A,C,D,B,E]. With s=3 and e=1,
        /// D is inserted at 1, giving [A,D,B,C,E]. s equal to e-1 or to e changes nothing.
        /// </summary>
        public void DragTwoAppsPosition(int s, int e)
        {
            if (s == e - 1) return;
            lock (this)
            {
                SmartHomeChannel t = SmartHomeChannels[s];
                ShareMemory v = ShareMemorys[s];
                if (s < e)
                {
                    SmartHomeChannels.RemoveAt(s);
                    ShareMemorys.RemoveAt(s);
                    SmartHomeChannels.Insert(e - 1, t);
                    ShareMemorys.Insert(e - 1, v);
                }
                else
                {
                    SmartHomeChannels.RemoveAt(s);
                    ShareMemorys.RemoveAt(s);
                    SmartHomeChannels.Insert(e, t);
                    ShareMemorys.Insert(e, v);
                }
            }
        }
        /// <summary>
        /// Linear scan returning the first matching index, or -1.
        /// </summary>
        public int smarthomeAppidExists(int appid)
        {
            for (int i = 0; i < SmartHomeChannels.Count; i++)
            {
                if (SmartHomeChannels[i].appid == appid)
                    return i;
            }
            return -1;
        }
        public int smarthomePIDExists(int pid)
        {
            for (int i = 0; i < SmartHomeChannels.Count; i++)
            {
                if (SmartHomeChannels[i].PID == pid)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// A non-numeric string returns null instead of throwing.
        /// </summary>
        public SmartHomeChannel FindSmartHomeChannelByAppid(string appid)
        {
            int id=-1;
            if (!int.TryParse(appid, out id)) return null;
            int index = smarthomeAppidExists(id);
            if (index < 0) return null;
            return SmartHomeChannels[index];
        }
        public SmartHomeChannel FindSmartHomeChannelByPID(string pid)
        {
            int id = -1;
            if (!int.TryParse(pid, out id)) return null;
            int index = smarthomePIDExists(id);
            if (index < 0) return null;
            return SmartHomeChannels[index];
        }

        /// <summary>
        /// Re-reads the channel from shared memory before checking `loaded`, so it sees the latest
        /// value stored in the mapped block rather than the cached list entry.
        /// </summary>
        public bool smarthomeidStarted(int smarthomeid)
        {
            for (int i = 0; i < SmartHomeChannels.Count; i++)
            {
                if (SmartHomeChannels[i].appid == smarthomeid)
                {

                    SmartHomeChannel channel = ReadSmartHomeInfo(i);
                    return channel.loaded;
                }
            }
            return false;

        }
        /// <summary>
        /// Replaces list entry `index` with the copy read from its mapped block. The index is not
        /// checked, so an out-of-range value throws from the List indexer.
        /// </summary>
        public SmartHomeChannel ReadSmartHomeInfo(int index)
        {
            SmartHomeChannels[index] = (SmartHomeChannel)ShareMemorys[index].ShareMemoryToObject(SmartHomeChannels[index]);
            return SmartHomeChannels[index];
        }
        public void WriteSmartHomeInfo(int index)
        {
            // Checks the index against Maxsmarthomes, then copies channel `index` into its mapped
            // block.
            if (index < 0 || index >= Maxsmarthomes) return;
            ShareMemorys[index].ObjectToShareMemory(SmartHomeChannels[index]);
        }

        /// <summary>
        /// Returns false when the limit is reached, the appid is already listed, a mutex cannot
        /// be created, or the shared block did not map; the channel is listed only when it mapped.
        /// </summary>
        public bool AddOneSmartHome(int appid)
        {
            if (SmartHomeChannels.Count >= Maxsmarthomes)
                return false;
            int index = smarthomeAppidExists(appid);
            if(index >=0)
                return false;

            // For appid 7 the mutexes are named mutexname + "Notify7" and mutexname + "Message7",
            // and the block is named sharememoryfile + "7". Processes using the same names share
            // the same lock and memory.
            SmartHomeChannel a = new SmartHomeChannel();
            a.appid = appid;
            // This unnamed Mutex only gives the ref argument a value; CreateMutex replaces it.
            Mutex m = new Mutex();
            {
                if (!ShareMemory.CreateMutex(SmartHomeChannel.mutexname + "Notify" + appid.ToString(), ref m)) return false;
            }
            Mutex mshare = new Mutex();
            {
                if (!ShareMemory.CreateMutex(SmartHomeChannel.mutexname +"Message" + appid.ToString(), ref mshare)) return false;
            }

            ShareMemory s = new ShareMemory(m, SmartHomeChannel.SHFLAG,mshare);
            // The return code of Init is not checked; m_ok alone decides the outcome. The block is
            // sized to the marshaled size of one SmartHomeChannel.
            s.Init(SmartHomeChannel.sharememoryfile + appid.ToString(), System.Runtime.InteropServices.Marshal.SizeOf(a));
            if (s.m_ok)
            {
                // Reads back whatever the block already holds, such as data left by another
                // process attached to the same name, then sets appid again so the list entry
                // matches the requested id.
                a = (SmartHomeChannel)s.ShareMemoryToObject(a);
                a.appid = appid;
                SmartHomeChannels.Add(a);
                ShareMemorys.Add(s);
            }
            return s.m_ok;
        }
        /// <summary>
        /// Tries up to 10 sends and sleeps 10 ms after each failure, so it gives up silently after
        /// about 100 ms of sleeping. The index is checked against Maxsmarthomes.
        /// </summary>
        public void NotifyDMP(int index, IotDictionary json)
        {
            if (index < 0 || index >= Maxsmarthomes)
                return;
            for (int i=0;i<10;i++)
            {
                if(ShareMemorys[index].AddNotify(json)) return;
                Thread.Sleep(10);
            }
        }
        public void NotifyDMPbyPID(int pid, IotDictionary json)
        {
            int index = smarthomePIDExists(pid);
            if (index < 0) return;
            NotifyDMP(index, json);
        }
        public void NotifyDMPbyPID(string pid, IotDictionary json)
        {
            int id = -1;
            if (!int.TryParse(pid, out id)) return ;
            NotifyDMPbyPID(id, json);
        }
        public void NotifyDMPbyAppID(int appid, IotDictionary json)
        {
            int index = smarthomeAppidExists(appid);
            if (index < 0) return;
            NotifyDMP(index ,json);
        }
        public void NotifyDMPbyAppID(string appid, IotDictionary json)
        {
            int id = -1;
            if (!int.TryParse(appid, out id)) return;
            NotifyDMPbyAppID(id, json);
        }
        /// <summary>
        /// The exit request is a STARTAPP command with "start" set to "0", sent through the
        /// channel's Notify queue.
        /// </summary>
        public void NotifyDMPExit(int index)
        {
            IotDictionary dic = new IotDictionary(SmartHomeChannel.SHFLAG);
            dic.AddNameValue("cmd", IotMonitorProtocol.STARTAPP);
            dic.AddNameValue("start", "0");
            NotifyDMP(index, dic);
        }
        /// <summary>
        /// Looks the channel up again by appid, so a copy that is not in the list still reaches the
        /// listed entry's queue.
        /// </summary>
        public void NotifyDMPExit(SmartHomeChannel channel)
        {
            int index=smarthomeAppidExists(channel.appid);
            if(index < 0 || index>=SmartHomeChannels.Count) return;
            NotifyDMPExit(index);
        }
        public void NotifyDMPExitByPID(string pid)
        {
            int id = -1;
            if (!int.TryParse(pid, out id)) return;
            int index=smarthomePIDExists(id);
            if (index < 0) return;
            NotifyDMPExit(index);
        }
        public void NotifyDMPExitByAppid(string appid)
        {
            int id = -1;
            if (!int.TryParse(appid, out id)) return;
            int index=smarthomeAppidExists(id);
            if (index < 0) return;
            NotifyDMPExit(index);
        }
        /// <summary>
        /// When the channel's PID belongs to a running process, the exit command is sent first,
        /// then the process gets 200 ms before Kill. GetProcessById throws when no such process
        /// exists; every exception here is swallowed so removal always goes ahead.
        /// </summary>
        public void RemoveOneSmartHome(int index)
        {
            if (index < 0 || index >= SmartHomeChannels.Count) return;
            try
            {
                System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(SmartHomeChannels[index].PID);
                if (p != null)
                {
                    if (!p.HasExited)
                    {
                        NotifyDMPExit(index);
                        Thread.Sleep(200);
                        p.Kill();
                    }
                }
            }
            catch
            { }
            // Releases the view before both entries are removed at the same index, which keeps the
            // two lists paired.
            ShareMemorys[index].Close();
            SmartHomeChannels.RemoveAt(index);
            ShareMemorys.RemoveAt(index);
        }
        /// <summary>
        /// An unknown id gives -1, which the range check in RemoveOneSmartHome turns into a no-op.
        /// </summary>
        public void RemoveOneSmartHomeByID(int _smarthomeid)
        {
            int index = smarthomeAppidExists(_smarthomeid);
            RemoveOneSmartHome(index);
        }
        public void RemoveOneSmartHome(SmartHomeChannel item)
        {
            RemoveOneSmartHomeByID(item.appid);
        }
        /// <summary>
        /// Field order must match LoadFromFile exactly: a count, then per channel appid,
        /// description, three booleans, five strings, Port, DeviceId, bServer, serverIP, CommMode.
        /// FileMode.Create truncates any existing file. Returns false when writing fails.
        /// </summary>
        public bool SaveToFile()
        {
            FileStream fs =null;
            try
            {
                // Closing the BinaryWriter on success also closes the underlying stream; on
                // failure only the stream is disposed.
                fs = new FileStream(Filename, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8);
                StreamReadWrite.WriteInt(bw, SmartHomeChannels.Count);
                for (int k = 0; k < SmartHomeChannels.Count; k++)
                {
                    SmartHomeChannel x = SmartHomeChannels[k];
                    StreamReadWrite.WriteInt(bw, x.appid);
                    StreamReadWrite.WriteString(bw, x.description);
                    StreamReadWrite.WriteBoolean(bw, x.canused);
                    StreamReadWrite.WriteBoolean(bw, x.autostart);
                    StreamReadWrite.WriteBoolean(bw, x.visible);
                    StreamReadWrite.WriteString(bw, x.name);
                    StreamReadWrite.WriteString(bw, x.assembly);
                    StreamReadWrite.WriteString(bw, x.password);
                    StreamReadWrite.WriteString(bw, x.starttime);
                    StreamReadWrite.WriteString(bw, x.user);
                    StreamReadWrite.WriteInt(bw, x.Port);
                    StreamReadWrite.WriteInt(bw, x.DeviceId);
                    StreamReadWrite.WriteBoolean(bw, x.bServer);
                    StreamReadWrite.WriteString(bw, x.serverIP);
                    StreamReadWrite.WriteInt(bw, x.CommMode);
                }
                bw.Close();bw.Dispose();
                fs.Close();fs.Dispose();
                return true;
            }
            catch 
            {
                if (fs != null) fs.Dispose();
                return false;
            }
        }
        /// <summary>
        /// A missing file keeps the current lists. Otherwise the lists are cleared first, so each
        /// successful AddOneSmartHome appends at index i and record i lines up with channel i.
        /// </summary>
        public void LoadFromFile()
        {
            if (!File.Exists(Filename)) return;
            Close();
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                fs = new FileStream(Filename, FileMode.Open);
                br = new BinaryReader(fs, Encoding.UTF8);
                int count = StreamReadWrite.ReadInt(br);
                for (int i = 0; i < count; i++)
                {
                    int ID = StreamReadWrite.ReadInt(br);
                    // A channel that cannot be added stops the loop, so later records stay unread;
                    // a read exception likewise keeps only the channels loaded so far.
                    if (!AddOneSmartHome(ID))
                    {
                        break;
                    }
                    SmartHomeChannel channel = SmartHomeChannels[i];
                    channel.description = StreamReadWrite.ReadString(br);
                    channel.canused = StreamReadWrite.ReadBoolean(br);
                    channel.autostart = StreamReadWrite.ReadBoolean(br);
                    channel.visible = StreamReadWrite.ReadBoolean(br);
                    channel.name = StreamReadWrite.ReadString(br);
                    channel.assembly = StreamReadWrite.ReadString(br);
                    channel.password = StreamReadWrite.ReadString(br);
                    channel.starttime = StreamReadWrite.ReadString(br);
                    channel.user = StreamReadWrite.ReadString(br);
                    channel.Port = StreamReadWrite.ReadInt(br);
                    channel.DeviceId = StreamReadWrite.ReadInt(br);
                    channel.bServer = StreamReadWrite.ReadBoolean(br);
                    channel.serverIP = StreamReadWrite.ReadString(br);
                    channel.CommMode = StreamReadWrite.ReadInt(br);
                    // Pushes list entry i, now holding the fields from the file, into its mapped
                    // block so other processes attached to it can see them.
                    WriteSmartHomeInfo(i);
                }
                br.Close();br.Dispose();
                fs.Close();fs.Dispose();
            }
            catch 
            {
                if (br != null)
                    br.Dispose();
                if (fs != null) fs.Dispose();
            }
        }

    }
}
