/*
 * Provides the two helpers that the wrapper tests share. WrapperClient owns one session on any
 * ISLGraphWrapper, in process or over net.tcp: it opens the session with a fresh GUID, sends obj
 * and request strings and parses the reply into the Result element. WrapperProcess is the endpoint
 * fixture: it takes a file lock so that only one test process at a time uses the ports. It then
 * waits for port 8731 to be free, starts the wrapper executable (through mono when running on
 * Mono) and waits for the port to open. Dispose kills the process and then releases the lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using SLGraphWrapper;
using Xunit;

namespace SLGraphWrapper.Tests
{
    /// <summary>
    /// One session on a wrapper (in process or over net.tcp): sends obj/request and returns the
    /// &lt;Result&gt; element.
    /// </summary>
    internal sealed class WrapperClient
    {
        private readonly ISLGraphWrapper _wrapper;
        /// <summary>
        /// A new GUID for each client, so every client is a separate session on the wrapper.
        /// </summary>
        public readonly string SessionId = Guid.NewGuid().ToString();

        public WrapperClient(ISLGraphWrapper wrapper, int secondsToDeath = 60)
        {
            _wrapper = wrapper;
            // A refused session fails the test right in the constructor.
            Assert.True(_wrapper.OpenSession(SessionId, secondsToDeath));
        }

        public bool TryCall(string obj, string request, out XmlElement result)
        {
            string xml;
            bool ok = _wrapper.ProcessRequest(SessionId, obj, request, out xml);
            XmlDocument doc = new XmlDocument();
            // An empty reply is not parsed, so result is null in that case.
            if (xml != "")
                doc.LoadXml(xml);
            result = doc.DocumentElement;
            return ok;
        }

        public XmlElement Call(string obj, string request)
        {
            XmlElement result;
            // The failure message shows the request and the returned XML.
            Assert.True(TryCall(obj, request, out result), request + " -> " + result.OuterXml);
            return result;
        }

        public static string Request(string name, string attributes = "", string children = "")
        {
            // Example: Request("AddProgram", "Number=\"1\"", "<Stream/>") gives <Request
            // Request="AddProgram" Number="1"><Stream/></Request>; without attributes a space
            // stays before ">", which is still valid XML.
            return "<Request Request=\"" + name + "\" " + attributes + ">" + children + "</Request>";
        }
    }

    /// <summary>
    /// The wrapper program started as README says (console host), reached over its configured
    /// endpoint. Ports 8731/8732 are shared with the other chain tests, hence the lock file.
    /// </summary>
    public sealed class WrapperProcess : IDisposable
    {
        private readonly FileStream _portsLock;
        private readonly Process _process;

        public WrapperProcess()
        {
            // A fixed name in the temp folder, so every test process on the machine contends for
            // the same file.
            string lockPath = Path.Combine(Path.GetTempPath(), "SLGraphChain.ports.lock");
            DateTime deadline = DateTime.Now.AddMinutes(10);
            while (true)
            {
                // A byte-range lock: Mono keeps FileShare.None within one process only.
                FileStream file = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    // Locks the first byte; while another process holds it this throws
                    // IOException, and the loop retries every 500 ms for up to 10 minutes before
                    // rethrowing. The held stream keeps the lock until Dispose.
                    file.Lock(0, 1);
                    _portsLock = file;
                    break;
                }
                catch (IOException)
                {
                    file.Dispose();
                    if (DateTime.Now > deadline)
                        throw;
                    Thread.Sleep(500);
                }
            }

            // A wrapper left running by someone else would answer in place of this one.
            deadline = DateTime.Now.AddSeconds(60);
            // Waits up to 60 seconds for the port to become free before giving up.
            while (PortOpen())
            {
                if (DateTime.Now > deadline)
                    throw new InvalidOperationException("Port 8731 is taken by another program.");
                Thread.Sleep(500);
            }

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(folder, "SLGraphWrapper.exe");
            // The Mono.Runtime type exists only on Mono; there the command is mono with the quoted
            // exe path, elsewhere the exe is started directly, both with -console.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "-console");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            _process = Process.Start(start);

            deadline = DateTime.Now.AddSeconds(60);
            // Fails early if the process has already exited, otherwise waits up to 60 seconds for
            // the port.
            while (!PortOpen())
            {
                if (DateTime.Now > deadline || _process.HasExited)
                    throw new InvalidOperationException("The wrapper did not open net.tcp://localhost:8731.");
                Thread.Sleep(200);
            }
        }

        private static bool PortOpen()
        {
            try
            {
                using (new TcpClient("localhost", 8731))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Each call builds a new channel factory and channel. The message, buffer and
        /// string-content limits are raised to 1000000 so large configuration XML fits.
        /// </summary>
        internal ISLGraphWrapper Connect()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxBufferSize = 1000000;
            binding.MaxReceivedMessageSize = 1000000;
            binding.ReaderQuotas.MaxStringContentLength = 1000000;
            return new ChannelFactory<ISLGraphWrapper>(binding, new EndpointAddress("net.tcp://localhost:8731/SLGraphWrapper")).CreateChannel();
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException if the process has already exited;
                // catching it still lets the lock be released. The exit wait is capped at 10
                // seconds.
                _process.Kill();
                _process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            // Releasing the lock lets the next waiting test process take the ports.
            _portsLock.Dispose();
        }
    }
}
