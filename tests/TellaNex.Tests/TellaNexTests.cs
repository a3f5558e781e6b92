/*
 * Drives the SLAdsRemove service through its text interface: SetConfig with key=value lines,
 * GetConfig, GetError, GetState, SetState and Browse. Every test starts from TestEnv.Service, and
 * players that must work past the licence refusal are prepared with TestEnv.Behind. GetState gives
 * a service line and then one line per player in the form
 * PlayerID;State;PreviewFrame;Timeout;ConfigCount. ConfigCount rises with each SetConfig on that
 * player, whether it is accepted or refused.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace TellaNex.Tests
{
    public class TellaNexTests
    {
        /// <summary>
        /// The two Start lines are accepted, unlike two Task lines. GetConfig appends ConfigCount
        /// to this text.
        /// </summary>
        const string Config = "Name=Channel 1\nLogo=logo.png\nDevice=" + TestEnv.Device + "\nTask=ads.avi\nStart=ad-start\nStart=ad-start2\nStop=ad-stop\nTimeout=90\nPreviewRate=5\n";

        [Fact]
        public void ConfigTextIsCheckedBeforeThePlayerStarts()
        {
            SLAdsRemove service = TestEnv.Service();
            // In the first case, " Device" with a leading space does not count as Device. The last
            // case, with \r\n endings, passes every check and is stopped only by the licence.
            string[][] cases =
            {
                new[] { "Name=a\nTask=t\n Device=" + TestEnv.Device, "ERROR! Device was not specified!" },
                new[] { "Name=a\nDevice=" + TestEnv.Device, "ERROR! Task was not specified!" },
                new[] { "Name=a\nTask=t\nTask=u\nDevice=" + TestEnv.Device, "ERROR! Task must be specified one time only!" },
                new[] { "Name=a\nTask=t\nDevice=Board1 In1", "ERROR! Can't find title engine for device 'Board1 In1'" },
                new[] { "Task=t\nDevice=" + TestEnv.Device, "ERROR! Name was not specified!" },
                new[] { "Name=a\r\nTask=t\r\nDevice=" + TestEnv.Device + "\r\n", "ERROR! There is no free license" },
            };
            foreach (string[] c in cases)
            {
                Assert.False(service.SetConfig("P", c[0]));
                Assert.Equal(c[1], service.GetError("P"));
            }
            // Six refused configs on one ID give ConfigCount=6, and the refused player stays
            // listed in Error with zero frame and timeout.
            Assert.Contains("PlayerID=P;State=Error;PreviewFrame=0;Timeout=0;ConfigCount=6\n", service.GetState());
            // A player in Error gives back no config text.
            Assert.Equal("", service.GetConfig("P"));
            // An empty config returns true, and the ID's error text then reads "Wrang player ID".
            Assert.True(service.SetConfig("P", ""));
            Assert.Equal("Wrang player ID", service.GetError("P"));
        }

        [Fact]
        public void GetConfigGivesBackTheConfigTextThatChangesThePlayer()
        {
            SLAdsRemove service = TestEnv.Service();
            TestEnv.Behind(service, "P", Config);

            string config = service.GetConfig("P");
            // ConfigCount is 2 from Behind: the refused first config plus the accepted one.
            Assert.Equal(Config + "ConfigCount=2\n", config);
            // GetConfig's output, ConfigCount line included, is accepted when fed back and counts
            // as a third config.
            Assert.True(service.SetConfig("P", config.Replace("Timeout=90", "Timeout=30")));
            Assert.Equal(Config.Replace("Timeout=90", "Timeout=30") + "ConfigCount=3\n", service.GetConfig("P"));
            Assert.Equal("", service.GetError("P"));
        }

        [Fact]
        public void StateTextListsTheServiceAndEachPlayer()
        {
            SLAdsRemove service = TestEnv.Service();
            TestEnv.Behind(service, "P", Config);
            Assert.False(service.SetConfig("Q", "Name=q\nTask=t\nDevice=Board2 Keyer"));

            Assert.True(service.SetState("P", enumSLAdsRemoverState.Task));
            string[] lines = service.GetState().Split('\n');
            Assert.Equal("PlayerID=Service;State=OK", lines[0]);
            // The pattern allows Timeout=89 as well as 90, because the count may drop by one
            // before GetState runs. PreviewFrame may be any number.
            Assert.Matches(@"^PlayerID=P;State=Task;PreviewFrame=\d+;Timeout=(89|90);ConfigCount=2$", lines[1]);
            // Q was refused because Board2 is not in the test registry, yet it is still listed
            // with one config.
            Assert.Equal("PlayerID=Q;State=Error;PreviewFrame=0;Timeout=0;ConfigCount=1", lines[2]);
            // A player in Error cannot change its state.
            Assert.False(service.SetState("Q", enumSLAdsRemoverState.Live));

            // With the service flag cleared, only the service line appears, in Error. The flag is
            // set again afterwards.
            TestEnv.SetServiceInited(false);
            Assert.Equal("PlayerID=Service;State=Error\n", service.GetState());
            TestEnv.SetServiceInited(true);
        }

        [Fact]
        public void BrowseListsFoldersOrTheFilesOfTheFilter()
        {
            SLAdsRemove service = TestEnv.Service();
            string dir = TestEnv.NewDir("browse");
            Directory.CreateDirectory(Path.Combine(dir, "archive"));
            foreach (string f in new[] { "a.AVI", "b.avi", "c.SLBlock", "d.txt" })
                File.WriteAllText(Path.Combine(dir, f), "");

            // An empty filter lists subfolders only, each followed by \n.
            Assert.Equal("archive\n", service.Browse(dir, ""));
            // The filter is separated by semicolons and ignores case, so a.AVI matches *.avi and
            // d.txt matches nothing. The result is sorted so the test does not depend on listing
            // order.
            Assert.Equal(new[] { "a.AVI", "b.avi", "c.SLBlock" }, service.Browse(dir, "*.avi;*.SLBlock").Split('\n').Where(s => s != "").OrderBy(s => s));
            // A missing folder gives empty text rather than an exception.
            Assert.Equal("", service.Browse(Path.Combine(dir, "missing"), ""));
        }

        [Fact]
        public void PlayersAreSavedAndComeBackAtStart()
        {
            SLAdsRemove service = TestEnv.Service();
            TestEnv.Behind(service, "P", Config);
            Assert.True(service.SetState("P", enumSLAdsRemoverState.Live));

            using (var k = Registry.LocalMachine.OpenSubKey(@"Software\PrivaDor-Nsk\TellaNex"))
            {
                Assert.Equal(1, (int)k.GetValue("PlayerCnt"));
                Assert.Equal("P", k.GetValue("Player1_ID"));
                Assert.Equal(Config + "ConfigCount=2\n", k.GetValue("Player1_Config"));
                // The state is saved as a number, and Live is stored as 2.
                Assert.Equal(2, (int)k.GetValue("Player1_State"));
            }

            // Stopping empties the player list. OnServiceStart is then called with the flag
            // cleared, as TestEnv.Service does, and brings the saved player back.
            service.OnServiceStop();
            Assert.Empty(TestEnv.Players);
            TestEnv.SetServiceInited(false);
            Assert.True(service.OnServiceStart());
            Assert.Equal(TestEnv.Device, TestEnv.Players.Single().DeviceName());
            // The restored player goes through the licence check again and is refused, but it
            // keeps its device.
            Assert.Equal("ERROR! There is no free license", service.GetError("P"));
        }
    }
}
