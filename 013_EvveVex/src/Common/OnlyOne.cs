using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Threading;

namespace Common
{
    /// <summary>
    /// Receives the command lines that later starts send to the running instance over a named
    /// pipe, and raises Message with each on the dispatcher of the thread that created it.
    /// </summary>
    public class MailServer
    {
        public event Action<string> Message;

        readonly string PipeName;
        readonly Dispatcher Dispatcher;
        NamedPipeServerStream Server;
        volatile bool Closed;

        public MailServer(string pipename)
        {
            PipeName = pipename;
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void Start()
        {
            new Thread(Listen) { IsBackground = true, Name = "MailServer " + PipeName }.Start();
        }

        void Listen()
        {
            while (!Closed)
            {
                try
                {
                    using (Server = new NamedPipeServerStream(PipeName, PipeDirection.In))
                    {
                        Server.WaitForConnection();
                        string text;
                        using (var reader = new StreamReader(Server))
                            text = reader.ReadToEnd();
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { if (Message != null) Message(text); }));
                    }
                }
                catch (Exception)
                {
                    if (!Closed) Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Sends one message to the server of that name; false when none answers in time.
        /// </summary>
        public static bool Send(string pipename, string text, int timeout = 2000)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipename, PipeDirection.Out))
                {
                    client.Connect(timeout);
                    using (var writer = new StreamWriter(client))
                        writer.Write(text);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            Closed = true;
            var server = Server;
            if (server != null) server.Dispose();
        }

        public static string MakeName(string name)
        {
            return "EvveVex." + name.Replace('\\', '.');
        }
    }

    /// <summary>
    /// Keeps the application to one process: a second start hands its command line to the first
    /// (Message) and, with exit, quits. With supportrestart a start waits a few seconds for an
    /// instance that is closing to end.
    /// </summary>
    public class OnlyOne
    {
        public static OnlyOne Instance;
        public event Action<string> Message;

        Mutex Mutex;
        MailServer Server;

        public OnlyOne(string name, bool exit, bool supportrestart)
        {
            Instance = this;
            name = MailServer.MakeName(name);
            if (Instances.Take(name, supportrestart, out Mutex))
            {
                Server = new MailServer(name);
                Server.Message += t => { if (Message != null) Message(t); };
                Server.Start();
            }
            else
            {
                MailServer.Send(name, Environment.CommandLine);
                if (exit) Environment.Exit(0);
            }
        }

        public void Close()
        {
            if (Server != null) Server.Close();
            Instances.Release(ref Mutex);
            Instance = null;
        }
    }

    /// <summary>
    /// Numbered variants of the application, one process each. A start whose first argument is
    /// a number is that variant: if it already runs, the command line goes to it and, with exit,
    /// this start quits. Without a number the start takes the lowest free variant.
    /// </summary>
    public class OnlyMany
    {
        public static OnlyMany Instance;
        public bool VariantSpecified;
        public string Variant;
        public MailServer MailServer;

        Mutex Mutex;

        public OnlyMany(string name, bool exit, bool supportrestart)
        {
            Instance = this;
            name = MailServer.MakeName(name);
            var args = Environment.GetCommandLineArgs();
            int n;
            if (args.Length > 1 && int.TryParse(args[1], NumberStyles.None, CultureInfo.InvariantCulture, out n) && n > 0)
            {
                VariantSpecified = true;
                Variant = n.ToString(CultureInfo.InvariantCulture);
                MailServer = new MailServer(name + "." + Variant);
                if (!Instances.Take(name + "." + Variant, supportrestart, out Mutex))
                {
                    MailServer.Send(name + "." + Variant, Environment.CommandLine);
                    if (exit) Environment.Exit(0);
                    return;
                }
            }
            else
            {
                for (n = 1; !Instances.Take(name + "." + n.ToString(CultureInfo.InvariantCulture), false, out Mutex); n++) { }
                Variant = n.ToString(CultureInfo.InvariantCulture);
                MailServer = new MailServer(name + "." + Variant);
            }
            MailServer.Start();
        }

        public void Close()
        {
            MailServer.Close();
            Instances.Release(ref Mutex);
            Instance = null;
        }
    }

    static class Instances
    {
        /// <summary>
        /// Owns the named mutex of the instance; a restart waits up to 5 s for the old owner.
        /// </summary>
        public static bool Take(string name, bool wait, out Mutex mutex)
        {
            bool created;
            mutex = new Mutex(true, name, out created);
            if (created) return true;
            try
            {
                if (wait && mutex.WaitOne(5000)) return true;
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
            mutex.Dispose();
            mutex = null;
            return false;
        }

        public static void Release(ref Mutex mutex)
        {
            if (mutex == null) return;
            try
            {
                mutex.ReleaseMutex();
            }
            catch (ApplicationException) { }
            mutex.Dispose();
            mutex = null;
        }
    }
}
