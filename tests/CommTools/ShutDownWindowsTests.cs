using System;
using System.IO;
using CommTools;
using Xunit;

namespace Tests.CommTools
{
    /// <summary>
    /// Runs against stubs/win32, which records the ExitWindowsEx call in the file named by
    /// EXITWINDOWSEX_LOG instead of ending the session (test.sh puts it on LD_PRELOAD / LD_LIBRARY_PATH).
    /// </summary>
    public class ShutDownWindowsTests : IDisposable
    {
        readonly string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ShutDownWindowsTests() { Environment.SetEnvironmentVariable("EXITWINDOWSEX_LOG", log); }
        public void Dispose() { File.Delete(log); }

        [Fact]
        public void EachJobAsksForItsExitFlags()
        {
            ShutDownWindows.PowerOff();
            ShutDownWindows.Reboot();
            ShutDownWindows.LogOff();
            ShutDownWindows.PowerOff(0);
            ShutDownWindows.Reboot(1);
            ShutDownWindows.LogOff(0);
            Assert.Equal(new[] { "12 0", "6 0", "4 0", "12 0", "6 0", "4 0" }, File.ReadAllLines(log));
        }
    }
}
