using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using TellaNex;

namespace TellaNexExample
{
    /// <summary>
    /// Lists the service's devices and signals, gets its settings, browses a folder, creates the
    /// player "Example" from a config text file on the first listed device, reads its config,
    /// error and state back and deletes it. Arguments: the config text file and the folder.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: TellaNexExample.exe <player config file> <folder to browse>");
                return 2;
            }
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<ISLAdsRemove>(binding, new EndpointAddress(ConfigurationManager.AppSettings["TellaNexAddress"]));
            ISLAdsRemove service = factory.CreateChannel();

            string devices = service.GetDevices(1033);
            Show("GetDevices(1033)", devices);
            Show("GetSignals(1033)", service.GetSignals(1033));
            string settings = service.GetSettings();
            Show("GetSettings()", settings);

            string folder = Path.GetFullPath(args[1]);
            string taskFilters = "";
            foreach (string line in settings.Split('\n'))
                if (line.StartsWith("TaskFilters="))
                    taskFilters = line.Substring("TaskFilters=".Length);
            Show(string.Format("Browse(\"{0}\", \"\")", folder), service.Browse(folder, ""));
            Show(string.Format("Browse(\"{0}\", \"{1}\")", folder, taskFilters), service.Browse(folder, taskFilters));

            // The player runs on the first device the service lists ("board regname").
            string config = File.ReadAllText(args[0]);
            string device = devices.Split('\n')[0].Split('\t')[0];
            if (device != "")
                config = "Device=" + device + "\n" + config;
            Show("Config text sent", config);
            Console.WriteLine("SetConfig(\"Example\", config) = {0}", service.SetConfig("Example", config));
            Show("GetError(\"Example\")", service.GetError("Example"));
            Show("GetConfig(\"Example\")", service.GetConfig("Example"));
            Show("GetState()", service.GetState());
            Console.WriteLine("SetConfig(\"Example\", \"\") (delete) = {0}", service.SetConfig("Example", ""));
            Show("GetState()", service.GetState());

            ((IClientChannel)service).Close();
            factory.Close();
            return 0;
        }

        static void Show(string call, string result)
        {
            Console.WriteLine("{0}:", call);
            foreach (string line in result.TrimEnd('\n').Split('\n'))
                Console.WriteLine("    " + line);
        }
    }
}
