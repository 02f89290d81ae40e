/*
 * Runs a kamailio SIP server as a child process for tests that need a real registrar and proxy.
 * The constructor picks a free port and writes a copy of the data config with that port filled in.
 * It then starts the process and blocks until the server answers a SIP OPTIONS. Dispose stops the
 * process and deletes the temporary folder, and the folder holds the config, runtime files and pid
 * file.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki.Tests.Network;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// Debian's kamailio as the SIP registrar and proxy, on 127.0.0.1 at a free port with the
    /// configuration of VoIP/Data/kamailio.cfg (users alice and bob), its runtime files in a
    /// temporary folder; stopped by its process id.
    /// </summary>
    internal sealed class Kamailio : IDisposable
    {
        private readonly Process _process;
        private readonly string _folder;

        public Kamailio()
        {
            Port = Loopback.FreePort();
            _folder = Directory.CreateTempSubdirectory("kamailio").FullName;
            string config = Path.Combine(_folder, "kamailio.cfg");
            // Every "PORT" in the template config is replaced with the chosen port, so the server
            // listens where Port says.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VoIP", "Data", "kamailio.cfg")).Replace("PORT", Port.ToString()));
            var start = new ProcessStartInfo("kamailio", $"-DD -E -m 32 -M 4 -f {config} -Y {_folder} -P {Path.Combine(_folder, "kamailio.pid")}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            _process = Process.Start(start);
            // The empty handlers together with BeginOutputReadLine and BeginErrorReadLine keep
            // draining both redirected pipes, so a full pipe buffer cannot block the server.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Port is already set at this point, because the readiness probe sends to it.
            WaitUntilAnswering();
        }

        public int Port { get; }

        private void WaitUntilAnswering()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int local = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            // Any datagram in reply counts as ready, so the probe needs no valid response. It only
            // has to be well-formed enough to be answered.
            byte[] options = Encoding.ASCII.GetBytes($"OPTIONS sip:127.0.0.1:{Port} SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{local};branch=z9hG4bKready\r\nMax-Forwards: 70\r\n" +
                $"From: <sip:test@127.0.0.1>;tag=1\r\nTo: <sip:127.0.0.1:{Port}>\r\nCall-ID: ready\r\nCSeq: 1 OPTIONS\r\nContent-Length: 0\r\n\r\n");
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // The OPTIONS is resent every 200 ms (Poll takes microseconds) for up to ten seconds,
            // and the loop stops early if the process has exited.
            while (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                udp.Send(options, options.Length, new IPEndPoint(IPAddress.Loopback, Port));
                if (udp.Client.Poll(200_000, SelectMode.SelectRead))
                {
                    return;
                }
            }
            // Cleanup runs before Assert.Fail throws, so a failed start still removes the process
            // and the folder.
            Dispose();
            Assert.Fail("kamailio did not start.");
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // SIGTERM lets the server shut down on its own. If it is still running after five
                // seconds, Kill(true) ends it along with any child processes.
                using (var kill = Process.Start("kill", "-TERM " + _process.Id))
                {
                    kill.WaitForExit();
                }
                if (!_process.WaitForExit(5000))
                {
                    _process.Kill(true);
                }
            }
            _process.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
