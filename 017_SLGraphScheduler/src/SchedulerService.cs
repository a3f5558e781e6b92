using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.Diagnostics;
using System.Threading;
using System.Configuration.Install;
using System.ComponentModel;

namespace SLGraphScheduler
{
    /// <summary>
    /// Windows service wrapper: hosts one shared scheduler instance on a named pipe endpoint and an
    /// HTTP endpoint.
    /// </summary>
    public class SchedulerService : ServiceBase
    {
        private ServiceHost serviceHost;
        private SLGraphScheduler scheduler;
        private EventLogTraceListener _eventLog;
        private System.ComponentModel.IContainer components;

        public SchedulerService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // The scheduler constructor below runs on this thread and reads the registry and
                // the configuration files, so the service asks for 120 s more before its start
                // counts as failed.
                try
                {
                    RequestAdditionalTime(120000);
                }
                catch (NotImplementedException)
                {
                    // Mono's ServiceBase (mono-service) doesn't implement it; nothing waits there.
                }
                System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart in");
                // The constructor also starts the scheduler's own checking thread, so sessions and
                // waiting for servers begin before the host is open.
                scheduler = new SLGraphScheduler();
                System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart new SLGraphScheduler()");
                System.Diagnostics.Trace.WriteLine(string.Format("SchedulerService::OnStart sync context = {0}", (System.Threading.SynchronizationContext.Current != null) ? System.Threading.SynchronizationContext.Current.ToString() : "-1"));

                // we need to initialize service host in the dedicated thread, because othervise Microsoft message pump does not work and all requests
                // are queued (that is stopping do not work).
                Thread initThread = new Thread(delegate() {
                    try
                    {
                        //create a URI to serve as the base address
                        Uri httpUrl = new Uri("http://localhost:8732/SLGraphScheduler");

                        //create ServiceHost
                        serviceHost = new ServiceHost(scheduler, httpUrl);
                        System.Diagnostics.Trace.WriteLine(string.Format("SchedulerService::OnStart::initThread sync context = {0}", (System.Threading.SynchronizationContext.Current != null) ? System.Threading.SynchronizationContext.Current.ToString() : "-1"));
                        System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart::initThread new ServiceHost(scheduler, uri)");

                        //Add a service endpoint
                        NetNamedPipeBinding npBinding = CreatePipeBinding();
                        // Passing an instance to ServiceHost needs the service type to use
                        // InstanceContextMode.Single, as SLGraphScheduler does. The binding names
                        // refer to binding sections in the application configuration.
                        serviceHost.AddServiceEndpoint(typeof(ISLGraphScheduler), npBinding, "net.pipe://localhost/SLGraphScheduler/");
                        System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart::initThread NetNamedPipe endpoint added");

                        WSHttpBinding httpBinding = CreateHttpBinding();
                        serviceHost.AddServiceEndpoint(typeof(ISLGraphScheduler), httpBinding, "http://localhost:8732/SLGraphScheduler");
                        System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart::initThread WSHttp endpoint added");

                        //Open service host
                        serviceHost.Open();
                        System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart::initThread serviceHost opened");
                    }
                    catch (Exception ex)
                    {
                        // A host that fails to open is traced and aborted, and the service stops.
                        System.Diagnostics.Trace.WriteLine(string.Format("SchedulerService::OnStart::initThread exception: {0}", ex.Message));
                        if (serviceHost != null)
                        {
                            serviceHost.Abort();
                        }
                        Stop();
                    }
                });
                // Background thread, so it never keeps the process alive after the service stops.
                initThread.IsBackground = true;
                initThread.Name = "ServiceHostInitThread";
                initThread.Start();
                System.Diagnostics.Trace.WriteLine("SchedulerService::OnStart out");
            }
            catch (Exception ex)
            {
                // Failures are traced and rethrown so that the start is reported as failed.
                System.Diagnostics.Trace.WriteLine(string.Format("SchedulerService::OnStart exception: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// The host is closed before the scheduler stops, so no new calls arrive while the final
        /// state is captured and saved. Exceptions are swallowed so that stopping always completes.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                if (serviceHost != null)
                {
                    try
                    {
                        serviceHost.Close();
                    }
                    catch
                    {
                        serviceHost.Abort();
                    }
                }
                serviceHost = null;
                if (scheduler != null)
                {
                    scheduler.Stop();
                }
                scheduler = null;
                _eventLog = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Console start (-console, used under Mono): the service's own start and stop without the
        /// service control manager. Runs until Enter, or until killed when stdin is at its end.
        /// </summary>
        internal void RunConsole()
        {
            OnStart(new string[0]);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            OnStop();
        }

        // Mono: the binding constructors that take a configuration name throw
        // NotImplementedException; the settings of app.config are then made in code.
        static NetNamedPipeBinding CreatePipeBinding()
        {
            try
            {
                return new NetNamedPipeBinding("Scheduler_NamedPipeBinding");
            }
            catch (NotImplementedException)
            {
                NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                binding.MaxBufferSize = 1000000;
                binding.MaxReceivedMessageSize = 1000000;
                binding.ReaderQuotas.MaxStringContentLength = 1000000;
                return binding;
            }
        }

        static WSHttpBinding CreateHttpBinding()
        {
            try
            {
                return new WSHttpBinding("Scheduler_HttpBinding");
            }
            catch (NotImplementedException)
            {
                WSHttpBinding binding = new WSHttpBinding(SecurityMode.None);
                binding.MaxReceivedMessageSize = 1000000;
                binding.ReaderQuotas.MaxStringContentLength = 1000000;
                return binding;
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ServiceName = "SLGraphScheduler";
		}
    }

    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "-console")
                new SchedulerService().RunConsole();
            else
                ServiceBase.Run(new ServiceBase[] { new SchedulerService() });
        }
    }
}
