/*
 * Starts a python3 HTTP stub on a free local port with a chosen releases file. It sets the stub as
 * WebRequest.DefaultWebProxy so the update check's requests reach it, then stops the stub and
 * restores the proxy afterwards. WithProxy on its own, pointed at a port with nothing listening,
 * stands for an unreachable server. The tests check the host's CheckForUpdates reply and update
 * form, and check that CheckUpdate.Check raises its form event only for a newer release.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using LabelCreator.Utils;
using Xunit;

namespace LabelCreator.Tests
{
    /// <summary>
    /// CheckForUpdates (and the start-up check's rule) against stubs/update_server.py,
    /// reached as the HTTP proxy.
    /// </summary>
    public class UpdateCheckTests
    {
        /// <summary>
        /// The library assembly's version, which the form reports as the current version.
        /// </summary>
        private static readonly string CurrentVersion = typeof(ServerVersion).Assembly.GetName().Version.ToString();

        [Fact]
        public void CheckForUpdatesWithNewerReleaseShowsUpdateForm()
        {
            var printed = WithStub("releases.json", () => HostSession.Run("CheckForUpdates {}"));

            Assert.Equal("CheckForUpdates -> \"Ok\"", Assert.Single(printed.Lines("CheckForUpdates -> ")));
            var form = printed.Lines("showUpdateFormCallback: ").Last();
            // The stub's newest release is above the current version, so HasUpdate is true.
            Assert.Contains("\"HasUpdate\":true,\"serverVersionString\":\"1.2.0.0\",\"currentVersionString\":\"" + CurrentVersion + "\"", form);
            Assert.Contains("\"version\":\"1.2.0.0\",\"releaseDate\":\"2024-09-23T00:00:00.0000000Z\",\"whatsNew\":[\"Serial label id generator.\"", form);
            Assert.Contains("Label search finds near matches.", form);
            // The older release's notes are left out of the form.
            Assert.DoesNotContain("First release.", form);
        }

        [Fact]
        public void CheckForUpdatesWithoutNewerReleaseOrServerShowsNoUpdate()
        {
            var noUpdate = WithStub("releases-noupdate.json", () => HostSession.Run("CheckForUpdates {}"));
            Assert.Contains("CheckForUpdates -> \"Ok\"", noUpdate);
            Assert.Contains("\"HasUpdate\":false,\"serverVersionString\":\"1.0.0.0\",\"currentVersionString\":\"" + CurrentVersion + "\"",
                Assert.Single(noUpdate.Lines("showUpdateFormCallback: ")));

            // Nothing listens on a freshly freed port, so the request fails, yet the command still
            // answers Ok.
            var noServer = WithProxy(FreePort(), () => HostSession.Run("CheckForUpdates {}"));
            Assert.Contains("CheckForUpdates -> \"Ok\"", noServer);
            var form = Assert.Single(noServer.Lines("showUpdateFormCallback: "));
            Assert.Contains("\"AvailableVersion\":null", form);
            // With no server, the server version is an empty string and AvailableVersion is null.
            Assert.Contains("\"HasUpdate\":false,\"serverVersionString\":\"\",\"currentVersionString\":\"" + CurrentVersion + "\"", form);
        }

        [Fact]
        public void StartupCheckRaisesFormOnlyForNewerVersion()
        {
            // CheckUpdate.Check() is what the check at start runs.
            int raised = 0;
            // raised counts across all three checks, so it stays at 1 when the second and third
            // checks raise nothing.
            ShowCheckUpdateFormHandler handler = (sender, version) => raised++;
            CheckUpdate.OnShowCheckUpdateForm += handler;
            try
            {
                Assert.Equal(1, WithStub("releases.json", () => { CheckUpdate.Check(); return raised; }));
                Assert.Equal(1, WithStub("releases-noupdate.json", () => { CheckUpdate.Check(); return raised; }));
                Assert.Equal(1, WithProxy(FreePort(), () => { CheckUpdate.Check(); return raised; }));
            }
            finally
            {
                CheckUpdate.OnShowCheckUpdateForm -= handler;
            }
        }

        private static T WithStub<T>(string releases, Func<T> action)
        {
            int port = FreePort();
            // The stub gets the port and the path of the releases file as arguments. Its output is
            // redirected so it does not mix with the test output.
            var stub = Process.Start(new ProcessStartInfo("python3")
            {
                Arguments = "\"" + Path.Combine(StubsFolder(), "update_server.py") + "\" " + port + " \"" + Path.Combine(StubsFolder(), releases) + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            try
            {
                WaitListening(port);
                return WithProxy(port, action);
            }
            finally
            {
                // Killed in finally so that a failed assertion does not leave the server running.
                stub.Kill();
                stub.WaitForExit();
            }
        }

        private static T WithProxy<T>(int port, Func<T> action)
        {
            // Every WebRequest that uses the default proxy goes to the given port until the old
            // proxy is put back.
            var previous = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
            try
            {
                return action();
            }
            finally
            {
                WebRequest.DefaultWebProxy = previous;
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read and then freed for the
            // stub.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitListening(int port)
        {
            // Retries the connection every 100 ms. After 100 caught failures the filter stops
            // matching and the SocketException propagates, about ten seconds in all.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static string StubsFolder([CallerFilePath] string thisFile = "")
        {
            // CallerFilePath fills in the path of this source file, so the stubs folder is found
            // beside the tests folder whatever the working directory.
            return Path.Combine(Path.GetDirectoryName(thisFile), "..", "stubs");
        }
    }
}
