/*
 * Starts the debugging console as a service under mono-service from its build output folder, which
 * sits beside this test assembly's own folder, and checks the first two lines the service writes
 * to standard output. The service process is killed at the end if it is still running, so it never
 * outlives the test.
 */
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace NorroFen.SudoVpnProviderTests
{
    /// <summary>
    /// The debugging console (003), started as a service from its build output folder.
    /// </summary>
    [TestFixture]
    public class DebuggerServiceTests
    {
        [Test]
        public void Console_Started_As_A_Service_Connects()
        {
            var tests = Path.GetDirectoryName(typeof(DebuggerServiceTests).Assembly.Location);
            // The console's folder is found by swapping the project folder name in the test
            // assembly's path, so both projects must keep the same relative build layout; for
            // example …/004_NorroFenSudoVpnProviderTests/bin/Debug becomes
            // …/003_NorroFenSudoVpnProviderConsole/bin/Debug.
            var folder = tests.Replace("004_NorroFenSudoVpnProviderTests", "003_NorroFenSudoVpnProviderConsole");
            // mono-service refuses to start while its lock file exists.
            var lockFile = Path.Combine(Path.GetTempPath(), "DebuggerServiceTests.lock");
            // File.Delete does not fail when the file is already gone, so a clean run passes
            // through here unchanged.
            File.Delete(lockFile);
            var process = Process.Start(new ProcessStartInfo("mono-service", $"--debug \"-d:{folder}\" \"-l:{lockFile}\" NorroFen.SudoVpnProviderConsole.exe") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // ReadLine blocks until the service writes a line, so a service that never writes
                // anything makes the test wait.
                Assert.That(process.StandardOutput.ReadLine(), Is.EqualTo("Starting debugging service"));
                Assert.That(process.StandardOutput.ReadLine(), Does.StartWith("VPN Provider is taking"));
            }
            finally
            {
                // Runs whether the assertions passed or failed.
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
        }
    }
}
