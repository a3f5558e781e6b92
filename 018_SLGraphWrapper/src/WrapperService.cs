using System;
using System.ServiceProcess;
using System.Threading;

namespace SLGraphWrapper
{
    /// <summary>
    /// The Windows service "SLGraphWrapper": it runs the SLGraphWrapper while started. With
    /// "-console" the same service runs in the console until Enter is pressed (or until the
    /// wrapper stops it because its host could not open).
    /// </summary>
    public class WrapperService : ServiceBase
    {
        private SLGraphWrapper _wrapper;
        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);

        public WrapperService()
        {
            ServiceName = "SLGraphWrapper";
        }

        protected override void OnStart(string[] args)
        {
            _wrapper = new SLGraphWrapper(this);
        }

        protected override void OnStop()
        {
            if (_wrapper != null)
                _wrapper.Stop();
            _stopped.Set();
        }

        private void RunConsole(string[] args)
        {
            OnStart(args);
            Console.WriteLine("SLGraphWrapper is running. Press Enter to stop.");
            Thread reader = new Thread(() =>
            {
                // Without a console (input at its end) the service runs until it is killed.
                if (Console.ReadLine() != null)
                    Stop();
            });
            reader.IsBackground = true;
            reader.Start();
            _stopped.WaitOne();
        }

        static void Main(string[] args)
        {
            WrapperService service = new WrapperService();
            if (args.Length > 0 && string.Compare(args[0], "-console", true) == 0)
                service.RunConsole(args);
            else
                ServiceBase.Run(service);
        }
    }
}
