/*
 * Logs off, reboots or powers off Windows through P/Invoke. DoExitWin opens the current process
 * token, looks up the shutdown privilege by name, enables it on the token with
 * AdjustTokenPrivileges and then calls ExitWindowsEx with the given flags. Each public method adds
 * EWX_FORCE to its action flag, and the overloads taking Seconds first block the calling thread
 * for that long.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommTools
{
    /// <summary>
    /// 系统关机与重启静态类
    /// </summary>
    public class ShutDownWindows
    { //必须加载,否则无法重启或关机
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const int EWX_LOGOFF = 0x00000000;
        internal const int EWX_SHUTDOWN = 0x00000001;
        internal const int EWX_REBOOT = 0x00000002;
        internal const int EWX_FORCE = 0x00000004;
        internal const int EWX_POWEROFF = 0x00000008;
        internal const int EWX_FORCEIFHUNG = 0x00000010;
        /// <summary>
        /// Packed to match the native TOKEN_PRIVILEGES layout with a single LUID-and-attributes
        /// entry, which is why Count is set to 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int DoFlag, int rea);
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr h);
        private static void DoExitWin(int DoFlag)
        {
            bool ok;
            TokPriv1Luid tp;
            IntPtr hproc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            // AdjustTokenPrivileges requires the token to have been opened with
            // TOKEN_ADJUST_PRIVILEGES.
            ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            // Fills the LUID in place inside tp, so the struct carries this system's identifier
            // for SeShutdownPrivilege.
            ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // A length of 0 with null previous-state pointers means the old privilege state is not
            // returned.
            ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            // The flag word comes straight from the callers, e.g. EWX_REBOOT | EWX_FORCE = 0x6;
            // the reason code is passed as 0.
            ok = ExitWindowsEx(DoFlag, 0);
            CloseHandle(htok);
        }
        /// <summary>
        /// 重启系统
        /// </summary>
        public static void Reboot()
        {
            DoExitWin(EWX_REBOOT | EWX_FORCE);
        }
        /// <summary>
        /// 关机
        /// </summary>
        public static void PowerOff()
        {
            DoExitWin(EWX_POWEROFF | EWX_FORCE);
        }
        /// <summary>
        /// 用户注销
        /// </summary>
        public static void LogOff()
        {
            DoExitWin(EWX_LOGOFF | EWX_FORCE);
        }
        /// <summary>
        /// 延时一定时间后关机
        /// </summary>
        /// <param name="Seconds">延时的秒数</param>
        public static void PowerOff(int Seconds)
        {
            // The delay is computed in int milliseconds, so Seconds = 30 sleeps 30000 ms, and zero
            // skips the sleep; the other delayed overloads work the same way.
            if (Seconds != 0) { Thread.Sleep(Seconds * 1000); }
            PowerOff();
        }
        /// <summary>
        /// 延时一定时间后重启
        /// </summary>
        /// <param name="Seconds">延时的秒数</param>
        public static void Reboot(int Seconds)
        {
            if (Seconds != 0) { Thread.Sleep(Seconds * 1000); }
            Reboot();
        }
        /// <summary>
        /// 延时一定时间后注销
        /// </summary>
        /// <param name="Seconds">延时的秒数</param>
        public static void LogOff(int Seconds)
        {
            if (Seconds != 0) { Thread.Sleep(Seconds * 1000); }
            LogOff();
        }
    }
}
