/*
 * Checks ApplicationUpdateManager against a FakeServer that serves a release list, reading results
 * from an in-memory NLog target rather than from return values. CheckUpdate serves the given
 * RELEASES text, adds a memory target to the logging configuration, and creates an
 * ApplicationUpdateManager through its non-public constructor. It runs GetUpdate with a Squirrel
 * UpdateManager pointed at the server and returns every logged message. The timer test instead
 * points the stored UpdateUri setting at the server, invokes the private timer callback, and
 * restores the setting afterwards.
 */
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Update;
using Squirrel;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class UpdateTests
    {
        private static async Task<string[]> CheckUpdate(string releases)
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "/updates/RELEASES", 200, releases);
                var log = new MemoryTarget("updates") { Layout = "${message}" };
                // Any existing configuration is reused so earlier targets keep working. Each call
                // adds one more rule, so targets from previous tests keep collecting too.
                var configuration = LogManager.Configuration ?? new LoggingConfiguration();
                configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, log);
                LogManager.Configuration = configuration;

                using (var manager = new UpdateManager(server.Url + "updates", null, null, new FileDownloader(new WebClient())))
                {
                    // A fresh manager each time: the program's single one keeps a pending restart.
                    var updates = (ApplicationUpdateManager)System.Activator.CreateInstance(typeof(ApplicationUpdateManager), true);
                    await updates.GetUpdate(manager);
                }
                Assert.NotNull(server.Last("/updates/RELEASES"));
                return log.Logs.ToArray();
            }
        }

        [Fact]
        public async Task AReleaseListWithNothingNewerFindsNoUpdate()
        {
            // Only version 0.0.1 is listed, which the test expects not to be newer than the
            // running program, so the manager logs that no update was found.
            var log = await CheckUpdate("0123456789012345678901234567890123456789 PrideNix.DesktopApp-0.0.1-full.nupkg 1024\n");

            Assert.Contains("No update found.", log);
        }

        [Fact]
        public async Task ANewerReleaseIsTakenUpAndItsInstallIsRefusedByTheStandIn()
        {
            var log = await CheckUpdate(
                "0123456789012345678901234567890123456789 PrideNix.DesktopApp-0.0.1-full.nupkg 1024\n" +
                "abcdefabcdefabcdefabcdefabcdefabcdefabcd PrideNix.DesktopApp-999.1.0-full.nupkg 2048\n");

            // A taken-up version is logged in four-part form, 999.1.0 as 999.1.0.0. The install
            // step is expected to fail, with its NotSupportedException written to the log rather
            // than thrown.
            Assert.Contains("Downloading version 999.1.0.0", log);
            Assert.DoesNotContain("No update found.", log);
            Assert.Contains(log, line => line.Contains("NotSupportedException"));
        }

        [Fact]
        public async Task ATimerTickWhoseFeedFailsLogsTheErrorInsteadOfThrowing()
        {
            using (var server = new FakeServer())
            {
                var log = new MemoryTarget("updatetick") { Layout = "${message}" };
                var configuration = LogManager.Configuration ?? new LoggingConfiguration();
                configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, log);
                LogManager.Configuration = configuration;
                var updates = (ApplicationUpdateManager)System.Activator.CreateInstance(typeof(ApplicationUpdateManager), true);
                var previous = AppSettings.Instance.GetSetting<string>("UpdateUri");
                // No RELEASES route is set on this server, so the callback's fetch fails. The test
                // expects a WebException in the log and no exception from the call.
                AppSettings.Instance.SaveSetting("UpdateUri", server.Url + "updates");
                try
                {
                    var tick = typeof(ApplicationUpdateManager).GetMethod("UpdateTimerCallback", BindingFlags.Instance | BindingFlags.NonPublic);
                    await (Task)tick.Invoke(updates, null);
                }
                finally
                {
                    AppSettings.Instance.SaveSetting("UpdateUri", previous);
                }

                Assert.NotNull(server.Last("/updates/RELEASES"));
                Assert.Contains(log.Logs, line => line.Contains("WebException"));
            }
        }
    }
}
