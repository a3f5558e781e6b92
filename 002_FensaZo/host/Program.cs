using System;
using System.ServiceModel;
using System.Threading;

namespace FensaZo
{
    /// <summary>
    /// Start of the game database service: hosts RalleNiaDataBase over net.tcp until Ctrl+C.
    /// The address is the one the plug-ins use unless another is given as the first argument.
    /// </summary>
    public static class Program
    {
        public const string DefaultAddress = @"net.tcp://localhost:4765/SLSportDataBase/";

        /// <summary>
        /// Opens the service at the address with the binding its clients create: the default
        /// NetTcpBinding with 1 MB quotas.
        /// </summary>
        public static ServiceHost OpenHost(string address)
        {
            NetTcpBinding tcpBinding = new NetTcpBinding();
            tcpBinding.ReaderQuotas.MaxStringContentLength = 1000000;
            tcpBinding.MaxReceivedMessageSize = 1000000;
            tcpBinding.MaxBufferSize = 1000000;

            ServiceHost host = new ServiceHost(typeof(RalleNiaDataBase), new Uri(address));
            host.AddServiceEndpoint(typeof(IDataBaseManager), tcpBinding, "");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : DefaultAddress;
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                ServiceHost host = OpenHost(address);
                Console.WriteLine("Game database service at {0}. Press Ctrl+C to stop.", address);
                stop.WaitOne();
                host.Close();
            }
        }
    }
}
