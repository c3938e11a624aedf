/*
 * Runs the UnifiedIoLauncher executable under mono and checks its console output, exit code and
 * debug log. Also calls UnifiedIoImpl directly to fetch an LEDM page by IPv4 address and by print
 * port name, comparing it with the copy kept under stubs/printer. Tests that need registry keys
 * under HKEY_LOCAL_MACHINE create them first and delete them in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using IdfSoftware.Contracts;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnifiedIoLauncher.Tests
{
    public class LauncherTests
    {
        static readonly string Launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnifiedIoLauncher.exe");

        /// <summary>
        /// Passes the guid as the launcher's only argument and optionally sends one Enter. It then
        /// asserts the exit code and returns everything the process printed.
        /// </summary>
        static string Run(string exe, string guid, string folder, bool pressEnter, int exitCode)
        {
            var process = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" {1}", exe, guid))
                {UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder});
            if (pressEnter)
            {
                process.StandardInput.WriteLine();
            }
            // Standard output is read to the end before WaitForExit, so a full output buffer
            // cannot block the child while the test waits on it.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(exitCode, process.ExitCode);
            return output;
        }

        [Fact]
        public void StartsWithGuidAndStopsOnEnter()
        {
            var output = Run(Launcher, "test-guid", Path.GetTempPath(), true, 0);
            Assert.Contains("Service is started with guid 'test-guid'.\nPress <ENTER> to exit.", output);
            Assert.Contains("Shutting down...", output);
        }

        [Fact]
        public void ShutsDownAfterIdleTimeout()
        {
            // Works on a copy so that the shipped launcher and its config stay untouched for the
            // other tests.
            var exe = Launcher + ".idle.exe";
            File.Copy(Launcher, exe, true);
            // Changes the quoted value "10" in the copy's config to "0.02". No Enter is sent, so
            // the test expects the timeout message and exit code 1.
            File.WriteAllText(exe + ".config", File.ReadAllText(Launcher + ".config").Replace("\"10\"", "\"0.02\""));
            Assert.Contains("UnifiedIoLauncher timed out. Shutting down.", Run(exe, "idle-guid", Path.GetTempPath(), false, 1));
        }

        [Fact]
        public void WritesDebugLogWhenDebugKeyExists()
        {
            const string debugKey = @"SOFTWARE\MellaDor\HPSATest";
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The key is created empty, because DebugLog only checks that it exists.
            Registry.LocalMachine.CreateSubKey(debugKey).Close();
            try
            {
                Run(Launcher, "debug-guid", folder, true, 0);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(debugKey);
            }
            var log = File.ReadAllText(Path.Combine(folder, @"C:\ProgramData\MellaDor\HP Support Framework\Debug", "unifiedio.log"));
            Assert.Contains("UnifiedIoLauncher (UnifiedIoLauncher) version", log);
            Assert.Contains("Service is started with guid 'debug-guid'", log);
        }
    }

    public class UnifiedIoImplTests
    {
        const string PagePath = "DevMgmt/ProductConfigDyn.xml";
        /// <summary>
        /// Walks five folders up from the test output folder to reach the stubs/printer tree, which
        /// holds the expected page content.
        /// </summary>
        static readonly string Page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/printer", PagePath));

        [Fact]
        public void ReadsLedmPageByIpv4Address()
        {
            var io = new UnifiedIoImpl();
            io.Initialize(UnifiedLedmSource.Ipv4Address, "127.0.0.1");
            Assert.True(io.VerifyAddress());
            Assert.Equal(Page, io.GetLedmData(PagePath));
            // A leading slash on the page path must give the same page.
            Assert.Equal(Page, io.GetLedmData("/" + PagePath));
            // A page that does not exist must come back as an empty string.
            Assert.Equal("", io.GetLedmData("DevMgmt/Missing.xml"));
            // Re-initializing the same instance with an unresolvable host must make VerifyAddress
            // fail and reads return an empty string.
            io.Initialize(UnifiedLedmSource.Ipv4Address, "printer.local");
            Assert.False(io.VerifyAddress());
            Assert.Equal("", io.GetLedmData(PagePath));
        }

        [Fact]
        public void ReadsLedmPageByPortName()
        {
            const string portKey = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\IP_127.0.0.1";
            // Stores the IPAddress value under the same Standard TCP/IP Port key path that
            // Address.CreateAddressFromPortName reads.
            Registry.LocalMachine.CreateSubKey(portKey).SetValue("IPAddress", "127.0.0.1");
            try
            {
                var io = new UnifiedIoImpl();
                io.Initialize(UnifiedLedmSource.PortName, "IP_127.0.0.1");
                Assert.True(io.VerifyAddress());
                Assert.Equal(Page, io.GetLedmData(PagePath));
                // No port key exists for this name, so address lookup must fail.
                io.Initialize(UnifiedLedmSource.PortName, "USB001");
                Assert.False(io.VerifyAddress());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(portKey);
            }
        }
    }
}
