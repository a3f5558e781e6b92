using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using SLAdsRemoveInstanceLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaNex.Tests
{
    /// <summary>
    /// Gives the tests their own registry (MONO_REGISTRY_PATH), set before the first registry use,
    /// with one board: title engine "Board1 Keyer1", its output preview and its input "SDI 1".
    /// Players are made just behind the licence check, which the stand-in always refuses.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "TellaNexTests");
        public const string Device = "Board1 Keyer1";

        static TestEnv()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Configure(@"FDExtSrvd\Objects\0", "Board", "Board1", "RegName", "Keyer1", "FriendlyName", "Program 1", "Type", 8);
            Configure(@"FDExtSrvd\Objects\1", "Board", "Board1", "RegName", "Preview1", "FriendlyName", "Program 1", "Type", 4);
            Configure(@"FDExtSrvd\Objects\2", "Board", "Board1", "RegName", "In1", "FriendlyName", "SDI 1", "Type", 2);
        }

        static void Configure(string key, params object[] values)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\PrivaDor-Nsk\" + key))
                for (int i = 0; i < values.Length; i += 2)
                    k.SetValue((string)values[i], values[i + 1]);
        }

        public static List<Player> Players
        {
            get { return (List<Player>)typeof(SLAdsRemove).GetField("m_Players", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
        }

        public static void SetServiceInited(bool inited)
        {
            typeof(SLAdsRemove).GetField("m_bInited", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, inited);
        }

        /// <summary>
        /// A started service with no players and no saved ones.
        /// </summary>
        public static SLAdsRemove Service()
        {
            Players.Clear();
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\PrivaDor-Nsk\TellaNex", false);
            SetServiceInited(false);
            var service = new SLAdsRemove();
            Assert.True(service.OnServiceStart());
            return service;
        }

        /// <summary>
        /// A player that the service created from the config text as far as the licence check,
        /// then given what a granted licence leads to (the initialised player in Bypass, the output
        /// preview found) and configured again through the service. Its ConfigCount is 2: the
        /// refused init and the change each count one.
        /// </summary>
        public static void Behind(SLAdsRemove service, string id, string config)
        {
            Assert.False(service.SetConfig(id, config));
            Assert.Equal("ERROR! There is no free license", service.GetError(id));
            Player player = Players.Find(p => p.PlayerID() == id);
            ((ISLAdsRemPlayer)Get(player, "m_Player")).State = eSLAdsRemoverState.eSLAdsRemState_Bypass;
            Set(player, "m_OutputPreview", new FDExtSrvdLib.FDExtMgrClass().get_FDObjectByIndex(1, FDExtSrvdLib.CFDObjType.FDOBJ_VIDEO_CAPTURE));
            Set(player, "m_bInited", true);
            Assert.True(service.SetConfig(id, config));
        }

        static object Get(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
        }

        public static string NewDir(string name)
        {
            string d = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(d);
            return d;
        }
    }
}
