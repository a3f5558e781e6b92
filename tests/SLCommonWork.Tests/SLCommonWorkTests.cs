/*
 * Tests SLCommonWork's settings stores, log reading, resource counting, COM wrapper error
 * tracking, capture inputs, GPI bindings and NotifyThread. The constructor runs TestEnv.Init
 * before every test. Many tests set up state by writing LocalMachine registry values through
 * Configure, then have the library read them back. The save tests go through RoundTrip: a filled
 * Values list is saved, then a fresh Values with the same Str name is added to the loading
 * partition and receives the stored values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using EvveVex;
using Microsoft.Win32;
using SLCommonWork.ComWrappers;
using Xunit;

namespace SLCommonWork.Tests
{
    /// <summary>
    /// A saved list named by its Str, with an int item and a string item; the [AutoInit] items are
    /// usable right after construction, as Make sets their Val at once.
    /// </summary>
    public class Values : SaveItemList<ItemDummy>
    {
        [AutoInit] public Item<int> Count;
        [AutoInit] public ItemString Name;
    }

    public class SLCommonWorkTests
    {
        public SLCommonWorkTests()
        {
            // xUnit builds a new instance for each test, so this setup runs before each test.
            TestEnv.Init();
        }

        static Values Make(string name)
        {
            var v = new Values { Str = "Capture" };
            v.Count.Val = 7;
            v.Name.Val = name;
            return v;
        }

        /// <summary>
        /// Under Mono the emulated registry gives a stored "&amp;quot;" back as a quote, so the
        /// names saved there hold none.
        /// </summary>
        static Values RoundTrip(SaveFile save, SaveFile load, string name = "Input <1> & 'A'")
        {
            // The save side adds a filled Values to the "SLCommonWork" partition; WasException
            // supplies the failure text if Save or Load returns false.
            save.GetPartition("SLCommonWork").Add(Make(name));
            Assert.True(save.Save(), save.WasException?.ToString());
            Assert.True(load.Load(), load.WasException?.ToString());
            // The Values must have the same Str as the saved one; adding it to the loaded
            // partition fills in Count and Name.
            var v = new Values { Str = "Capture" };
            load.GetPartition("SLCommonWork").Add(v);
            return v;
        }

        [Fact]
        public void DumbCryptRoundTripsAndObscures()
        {
            // The text mixes a Cyrillic letter with XML quotes and brackets to test that they
            // round-trip.
            string text = "Settings \u0416 <x a=\"1\"/>";
            byte[] bytes = DumbCrypt.Encrypt(text, 12345);
            // After the first four bytes, the encrypted bytes do not contain the plain text when
            // read as UTF-16.
            Assert.DoesNotContain("Settings", System.Text.Encoding.Unicode.GetString(bytes, 4, bytes.Length - 4));
            Assert.Equal(text, DumbCrypt.Decrypt(bytes));
            // The Base64 pair round-trips the same text.
            Assert.Equal(text, DumbCrypt.Decrypt64(DumbCrypt.Encrypt64(text)));
        }

        [Fact]
        public void SaveFileBinSavesAnObscuredFileAndLoadsIt()
        {
            // The "sub" folder is not created here, so saving has to create it under the new
            // directory.
            string file = Path.Combine(TestEnv.NewDir("bin"), "sub", "Settings.bin");
            // This name keeps its double quote, unlike the registry default name.
            var v = RoundTrip(new SaveFileBin(file), new SaveFileBin(file), "Input <1> & \"A\"");
            Assert.Equal(7, v.Count.Val);
            Assert.Equal("Input <1> & \"A\"", v.Name.Val);
            // The saved file does not show the list's Str as UTF-16 text.
            Assert.DoesNotContain("Capture", System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(file)));
        }

        [Fact]
        public void SaveFileRegSavesIntoTheRegistryAndLoadsIt()
        {
            string key = @"Software\SLCommonWorkTests\Reg";
            var v = RoundTrip(new SaveFileReg(key), new SaveFileReg(key));
            Assert.Equal(7, v.Count.Val);
            // SaveFileReg keeps readable text in the key's "SaveData" value.
            Assert.Contains("Capture", (string)Registry.LocalMachine.OpenSubKey(key).GetValue("SaveData"));

            // SaveFileRegBin stores "SaveData" as bytes under its own key.
            var bin = RoundTrip(new SaveFileRegBin(key + "Bin"), new SaveFileRegBin(key + "Bin"));
            Assert.Equal("Input <1> & 'A'", bin.Name.Val);
            Assert.IsType<byte[]>(Registry.LocalMachine.OpenSubKey(key + "Bin").GetValue("SaveData"));
        }

        [Fact]
        public void SaveFileRegLoadOfAMissingKeyFails()
        {
            var load = new SaveFileReg(@"Software\SLCommonWorkTests\Missing");
            // A missing key makes Load return false and keeps the exception instead of throwing
            // it.
            Assert.False(load.Load());
            Assert.NotNull(load.WasException);
        }

        [Fact]
        public void ReadLogReadsTheMessagesTheLogServiceWrote()
        {
            string folder = TestEnv.NewDir("log");
            // The log service writes its files to the folder named in this registry value.
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\PrivaDor-Nsk\SLLogService"))
                k.SetValue("Folder", folder);
            var sender = new Com_SLLSLogSender();
            sender.SetOwner("Capture 1");
            DateTime before = DateTime.Now.AddSeconds(-1);
            // Control characters in a message must come back unchanged.
            sender.Log("Board/Input", "Error", "No signal on input \u0001\u0002\u0003 SDI 1");
            // An empty message is also written and read back, as the third Info record below
            // shows.
            sender.Log("Board", "Info", "");
            Assert.False(sender.WasError, sender.ErrorReport());

            // Today's range finds the single file holding both messages.
            List<string> files = ReadLog.GetFiles(folder, DateTime.Now.AddDays(-1), DateTime.Now);
            Assert.Single(files);
            // A time whose low FILETIME word has its top bit set.
            var utc = new DateTime(2026, 12, 1, 12, 0, 4, DateTimeKind.Utc);
            // A raw record built from the arguments is appended to the same file as a third
            // message.
            byte[] record = SLLogDllLib.SLLSLogSenderClass.Record(utc, 9, "Info", "Other", "Board", "At noon");
            using (var f = new FileStream(files[0], FileMode.Append))
                f.Write(record, 0, record.Length);
            List<LogMessage> log = ReadLog.Read(files[0]);
            Assert.Equal(3, log.Count);
            // The time with the top bit set in its low word is read back exactly as UTC.
            Assert.Equal(utc, log[2].Time);
            Assert.Equal("At noon", log[2].Message);
            Assert.Equal(new[] { "Error", "Info", "Info" }, log.Select(m => m.Type));
            Assert.Equal("Capture 1", log[0].Owner);
            Assert.Equal("Board/Input", log[0].Source);
            Assert.Equal("No signal on input \u0001\u0002\u0003 SDI 1", log[0].Message);
            Assert.Equal("", log[1].Message);
            // Consecutive messages from one sender get consecutive numbers.
            Assert.Equal(log[0].Number + 1, log[1].Number);
            // The stored time is UTC, so it is converted to local time before being compared with
            // DateTime.Now bounds.
            Assert.InRange(log[0].Time.ToLocalTime(), before, DateTime.Now.AddSeconds(1));
            // A window two to three days back finds no files.
            Assert.Empty(ReadLog.GetFiles(folder, DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-2)));
        }

        [Fact]
        public void FDResourceCounterIsRefusedAndKeepsWhatItCannotUnlock()
        {
            // The interface must be created before a counter can ask for resources.
            Assert.True(FDExtFace.Instance.Create());
            var counter = new FDResourceCounter(7);
            // Here the request is rejected: Add returns false, the count stays 0, and removing
            // from an empty list succeeds.
            Assert.False(counter.Add());
            Assert.Equal("Rejected", counter.ErrorText);
            Assert.Equal(0, counter.GetAll());
            Assert.True(counter.Remove());

            // From just behind the lock: a holder in the list, which the server never locked.
            var list = (List<Com_SLResourceHolder>)typeof(FDResourceCounter).GetField("List", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(counter);
            // The private list is reached by reflection to insert a holder directly.
            list.Add(new Com_SLResourceHolder());
            // Unlocking the holder fails, so Remove returns false and names the call and software
            // id 7.
            Assert.False(counter.Remove());
            Assert.StartsWith("IFDExtSecurity.UnlockSoftwareID(7) failed:", counter.ErrorText);
            counter.RemoveAll();
            // RemoveAll keeps the holder it could not unlock, so one remains.
            Assert.Equal(1, counter.Count);
        }

        [Fact]
        public void ComWrapperPassesValuesAndErrorsThrough()
        {
            var key = new Com_SLLocalMachineKey();
            Assert.True(key.Valid);
            // 0x80000002 is the HKEY_LOCAL_MACHINE handle.
            key.Root.SetRootKey(0x80000002, @"Software\SLCommonWorkTests\Wrapper");
            key.Create("");
            key.SetBinaryValue("Bytes", new byte[] { 1, 2, 3 });
            key.SetDWORDValue("Number", 42);
            byte[] bytes;
            key.QueryBinaryValue("Bytes", out bytes);
            uint number;
            key.QueryDWORDValue("Number", out number);
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
            Assert.Equal(42u, number);
            Assert.False(key.WasError);

            string text = "kept";
            // A failed query sets the out value to null even though it started as "kept".
            key.QueryStringValue("Missing", out text);
            Assert.Null(text);
            Assert.True(key.LastError);
            // The stored result is HRESULT 0x80070002, the Win32 file-not-found code.
            Assert.Equal(unchecked((int)0x80070002), key.Result);
            Assert.StartsWith("SLLocalMachineKey.QueryStringValue(Missing) failed:", key.ErrorReport());

            // A later successful call clears LastError, but WasError stays set.
            key.QueryDWORDValue("Number", out number);
            Assert.False(key.LastError);
            Assert.True(key.WasError);
            // After that successful call there is no report to give, although WasError is still
            // true.
            Assert.Null(key.ErrorReportOrNull());
        }

        /// <summary>
        /// Values come as pairs of name then value, written under the given subkey.
        /// </summary>
        static void Configure(string key, params object[] values)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\PrivaDor-Nsk\" + key))
                for (int i = 0; i < values.Length; i += 2)
                    k.SetValue((string)values[i], values[i + 1]);
        }

        [Fact]
        public void CaptureStageListsTheServersInputsAndReadsThem()
        {
            // Object 0 is a 1920×1080 input with 4 sound channels and two languages.
            Configure(@"FDExtSrvd\Objects\0", "Board", "Board A", "RegName", "In1", "Width", 1920, "Height", 1080, "Channels", 4, "Languages", "eng,rus");
            // Object 1 has Type 4 and is not listed as an input, so only one input remains.
            Configure(@"FDExtSrvd\Objects\1", "Board", "Board A", "RegName", "Preview", "Type", 4);
            // Closing and creating again makes the interface read the objects just written.
            FDExtFace.Instance.Close();
            Assert.True(FDExtFace.Instance.Create());
            var info = Assert.Single(FDExtFace.Instance.Inputs);
            // The unique name is Board/RegName.
            Assert.Equal("Board A/In1", info.UniqueName);

            var input = new FDExtFace.VideoInput(info);
            Assert.True(input.Valid);
            // 1920×1080 counts as HD and its fields come top first.
            Assert.True(input.IsHD);
            Assert.Equal(FDExtFace.Fields.TopFirst, input.Fields);
            Assert.Equal(new[] { "eng", "rus" }, input.LngParams.Lngs);
            IntPtr buffer = Marshal.AllocHGlobal(1920 * 540 * 4);
            try
            {
                long frame;
                bool wide;
                // One field of 1920×540 pixels at 4 bytes each fills the buffer.
                input.GetVideoField(0, new Pixels(buffer, 1920, 540), out frame, out wide, 1);
                Assert.False(input.LastError, input.ErrorReport());
                Assert.True(wide);
                // A full-frame size does not match a field, so the call sets LastError.
                input.GetVideoField(0, new Pixels(buffer, 1920, 1080), out frame, out wide, 1);
                Assert.True(input.LastError);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            var levels = new double[4];
            long soundFrame;
            input.GetSoundLevels(levels, out soundFrame);
            Assert.False(input.LastError, input.ErrorReport());
            // There is one level per configured channel, and all of them are above zero.
            Assert.All(levels, l => Assert.True(l > 0));

            bool signal, data;
            // Changing the registry value is seen by the open input without creating it again.
            Configure(@"FDExtSrvd\Objects\0", "Signal", 0);
            Assert.True(input.GetInputState(out signal, out data));
            Assert.False(signal);
        }

        [Fact]
        public void GpiBindingsReadInputsOnceEachAndSetOutputs()
        {
            // Type 1 is an input, Type 0 an output, and Valid 0 excludes "Off" from the list.
            Configure(@"SLGPIServer\GPIs\In1", "Type", 1, "State", 0);
            Configure(@"SLGPIServer\GPIs\Out1", "Type", 0);
            Configure(@"SLGPIServer\GPIs\Off", "Type", 1, "Valid", 0);
            // Mono's registry gives the key names back in lower case.
            SLGPIFace.Instance.Init();
            Assert.Equal(new[] { "in1", "out1" }, SLGPIFace.Instance.All.Select(g => g.Name));

            var input = new GPIInputBoolBindName();
            input.SetName("in1", true);
            Assert.False(input.GetState());
            int ticks = 0;
            Configure(@"SLGPIServer\GPIs\In1", "State", 1);
            // CheckChange reports the change from 0 to 1 once; the next call sees no change.
            Assert.True(input.CheckChange(true, ref ticks));
            Assert.False(input.CheckChange(true, ref ticks));
            Assert.True(input.GetState());

            var again = new GPIInputBoolBindName();
            again.SetName("in1", true);
            // A second binding to a name already in use is refused.
            Assert.Equal("Signal in1 already used", again.ErrorText.Translation);
            again.SetName("off", true);
            // "off" is not in the list, so it is reported as not found.
            Assert.Equal("Signal off not found", again.ErrorText.Translation);

            var output = new GPIBoolBindName();
            output.SetName("out1", true);
            output.SetState(true);
            // SetState(true) writes State 1 to the output's key.
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(@"Software\PrivaDor-Nsk\SLGPIServer\GPIs\Out1").GetValue("State"));
            // A handle whose bounds are equal scales to the start of the range.
            Assert.Equal(0, new SLGPIFace.HandleInfo { MinValue = 5, MaxValue = 5, Value = 5 }.Zoom(0, 100));
            input.Close();
            output.Close();
        }

        [Fact]
        public void NotifyThreadDropsACallWhileBusyWhenItMay()
        {
            var thread = new NotifyThread("Test");
            var gate = new ManualResetEvent(false);
            var ran = new List<string>();
            // The first call blocks on the gate, which keeps the thread busy.
            thread.Call("first", () => { gate.WaitOne(); lock (ran) ran.Add("first"); }, null, true);
            Assert.True(thread.Busy);
            // This call may be dropped (last argument true), and it is dropped because the thread
            // is busy.
            thread.Call("dropped", () => { lock (ran) ran.Add("dropped"); }, null, true);
            // This call may not be dropped, so it waits in the queue.
            thread.Call("queued", () => { lock (ran) ran.Add("queued"); }, null, false);
            gate.Set();
            thread.Exit();
            // Exit runs the queued call before returning, so the dropped call is the only one
            // missing.
            Assert.Equal(new[] { "first", "queued" }, ran);
            Assert.False(thread.Busy);
        }
    }
}
