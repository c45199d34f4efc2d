/*
 * Tests ADScanner against a real LDAP server, slapd. The fixture loads computers.ldif into an
 * empty database, starts slapd on a free loopback port and waits until it accepts TCP connections.
 * It kills slapd after the class's tests. xUnit builds the fixture once for the class through
 * IClassFixture and passes it to the test constructor. One test expects the two servers with their
 * descriptions; the other points the scanner at a port nobody listens on and expects an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SwatLauncher.Tests
{
    /// <summary>
    /// Runs slapd, the stand-in for a domain controller in stubs/ad, on a port of its own with
    /// computers.ldif loaded, and stops it when the tests end.
    /// </summary>
    public sealed class DomainControllerStandIn : IDisposable
    {
        private readonly Process _slapd;

        /// <summary>
        /// Chosen once, when the fixture is built, and used both for slapd's listen URL and by the
        /// tests.
        /// </summary>
        public int Port { get; } = FreePort();

        public DomainControllerStandIn()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ad");
            string database = Path.Combine(folder, "db");
            // Deleting the database means each run holds exactly what computers.ldif loads.
            if (Directory.Exists(database)) Directory.Delete(database, true);
            Directory.CreateDirectory(database);

            // slapadd must finish before slapd opens the database. "../computers.ldif" is resolved
            // from the "ad" working folder.
            Start(folder, "/usr/sbin/slapadd", "-f slapd.conf -l ../computers.ldif").WaitForExit();
            // With -d, slapd stays in the foreground, so this process is the server itself and
            // Kill in Dispose stops it.
            _slapd = Start(folder, "/usr/sbin/slapd", $"-d 0 -f slapd.conf -h ldap://127.0.0.1:{Port}/");
            // Tries to connect up to 101 times, 100 ms apart. On the 101st failure the filter no
            // longer matches, so the SocketException escapes and the fixture fails.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process Start(string folder, string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { WorkingDirectory = folder, UseShellExecute = false });
        }

        public void Dispose()
        {
            // Waiting for exit makes sure slapd has stopped before Dispose returns.
            _slapd.Kill();
            _slapd.WaitForExit();
        }
    }

    public class ADScannerTests : IClassFixture<DomainControllerStandIn>
    {
        private readonly DomainControllerStandIn _domainController;

        public ADScannerTests(DomainControllerStandIn domainController)
        {
            _domainController = domainController;
        }

        [Fact]
        public void ScanReturnsWindowsServersWithHostNameAndDescription()
        {
            var servers = new ADScanner().ScanDomainForServers($"localhost:{_domainController.Port}");

            // Tuples sort by host name and then description, so the check does not depend on the
            // order LDAP returns entries. A computer without a description is expected as "".
            servers.Sort();
            Assert.Equal(new[] { ("srv1.test.local", "File server"), ("srv2.test.local", "") }, servers);
        }

        [Fact]
        public void ScanRethrowsWhenNoDomainControllerAnswers()
        {
            // The port was just released and nothing listens on it, so the connection is refused.
            Assert.ThrowsAny<Exception>(() => new ADScanner().ScanDomainForServers($"127.0.0.1:{DomainControllerStandIn.FreePort()}"));
        }
    }
}
