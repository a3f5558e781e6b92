/*
 * Tests SLStreamCapture without the graph chain. It covers the start-up registration refusal, the
 * record names that FileNameTemplateHolder builds, AddGraphForm refusing a name with '_', and
 * XmlGraphConfigParser reading and editing device settings in a graph XML string. The UI tests
 * turn off WindowsFormsSynchronizationContext.AutoInstall, show a form, and let Dialogs.Answer
 * handle each modal dialog in turn from a timer. They also check Dialogs.Unexpected for any dialog
 * the steps did not expect.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static SLStreamCapture.Tests.Dialogs;

namespace SLStreamCapture.Tests
{
    /// <summary>
    /// The start's registration check, the file-name template rules and the graph configuration
    /// parser, without the graph chain.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the static Unexpected list is emptied
        /// before each one.
        /// </summary>
        public ProgramTests()
        {
            Unexpected.Clear();
        }

        /// <summary>
        /// The message-queue stand-in registers no computer, so the start says so and closes.
        /// </summary>
        [Fact]
        public void StartIsRefusedOnAnUnregisteredComputer()
        {
            // as Program.Main, on a machine whose installation made the settings folder
            System.IO.Directory.CreateDirectory(new SLRegServiceLib.SLDefaultDirectoriesClass().GetSettingsDirectory());
            // Stops forms from installing a WindowsFormsSynchronizationContext on the test thread
            // when they are created.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            MainForm form = new MainForm();
            MainForm.This = form;
            string message = null;
            // Mono's message box keeps its text in a field of its own form
            using (Answer(form, Press("OK", w => message = w.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Select(f => f.GetValue(w) as string).FirstOrDefault(t => t != null && t.Contains("registration")))))
            {
                // No Application.Run here, so DoEvents pumps the messages, including the
                // answerer's BeginInvoke calls. It does so until the form closes itself or 20 s
                // pass.
                form.Show();
                DateTime deadline = DateTime.Now.AddSeconds(20);
                while (!form.IsDisposed && DateTime.Now < deadline)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
            Assert.True(form.IsDisposed);
            // The text was taken from the message box's own fields by the OK step. It must be the
            // resource text for an unregistered computer.
            Assert.Equal(SLStreamCapture.Properties.Resources.Err_No_RegistrationLocalhost, message);
        }

        [Fact]
        public void FileNameTemplatesNameRecordsByIndexOrStartTime()
        {
            FileNameTemplateHolder holder = new FileNameTemplateHolder();
            DateTime start = new DateTime(2024, 3, 5, 14, 7, 9);
            // With the default template type, the name is returned unchanged.
            Assert.Equal("news.wmv", holder.applyTemplate("news.wmv", start, start, 3));

            holder.TemplateType = FileNameTemplateHolder.FileNameTemplateType.Consecutive;
            holder.NameMask = "rec";
            // Consecutive template: the mask plus the index 3, keeping the original extension.
            Assert.Equal("rec3.wmv", holder.applyTemplate("news.wmv", start, start, 3));

            holder.TemplateType = FileNameTemplateHolder.FileNameTemplateType.DateTime;
            // A DateTime template with no date parts chosen is just the mask.
            Assert.Equal("rec.wmv", holder.applyTemplate("news.wmv", start, start, 3));
            // the default date mask, the 24-hour clock
            holder.UseDate = true;
            holder.UseHours = true;
            holder.UseMinutes = true;
            // The parts are joined with '_': the start's date as year_month_day, then hour 14 on
            // the 24-hour clock and minute 07. Seconds are left out.
            Assert.Equal("rec_2024_03_05_14_07.wmv", holder.applyTemplate("news.wmv", start, start, 3));
        }

        /// <summary>Sub-graphs are named "base_n", so a format's name with '_' is refused in the form.</summary>
        [Fact]
        public void AddGraphRefusesANameWithTheSubGraphSeparator()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (Form host = new Form())
            using (AddGraphForm dialog = new AddGraphForm())
            {
                // Answer waits until the main form has a handle, so the host is shown before the
                // dialog opens.
                host.Show();
                dialog.Server = "localhost";
                bool refused = false;
                DialogResult result;
                // Pressing OK with "Night_Show" opens the error box from inside that click. The
                // second step answers it and records whether its text is the invalid-character
                // message. After the click returns, the first step closes the dialog, so
                // ShowDialog returns Cancel.
                using (Answer(host,
                    w =>
                    {
                        Press("OK", d => Find<TextBox>(d, "txtName").Text = "Night_Show")(w);
                        w.Close();
                    },
                    Press("OK", w => refused = w.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .Any(f => f.GetValue(w) as string == SLStreamCapture.Properties.Resources.Err_Graph_InvalidChar))))
                    result = dialog.ShowDialog(host);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.True(refused);
            }
        }

        [Fact]
        public void ParserEditsTheCaptureDevicesParameters()
        {
            // One input device and two output devices. Only the file writer has a FileName to edit
            // and an enum parameter.
            string xml = "<Graph Name=\"AppSLNews\">" +
                "<InputDevice Id=\"1\" DisplayName=\"SL UDP/RTP\"><Settings Id=\"Network\"><Param ParamID=\"p\" Name=\"FileName\" Value=\"in\"/></Settings></InputDevice>" +
                "<OutputDevice Id=\"2\" DisplayName=\"SL RTP/UDP\"><Settings Id=\"Network\"><Param ParamID=\"a\" Name=\"FileName\" Value=\"net\"/></Settings></OutputDevice>" +
                "<OutputDevice Id=\"3\" DisplayName=\"SL File Writer\"><Settings Id=\"File\">" +
                "<Param ParamID=\"b\" Name=\"FileName\" Value=\"capture.ts\"/>" +
                "<Param ParamID=\"c\" Name=\"Each day\" Value=\"1\"><Enum Name=\"Yes\" Value=\"1\"/><Enum Name=\"No\" Value=\"0\"/></Param>" +
                "</Settings></OutputDevice></Graph>";

            // named device, or the first output device
            Assert.Equal("capture.ts", XmlGraphConfigParser.getDeviceFileName(xml, " sl file writer "));
            // "Capture device" names no device, so the first output device, SL RTP/UDP, answers
            // with "net".
            Assert.Equal("net", XmlGraphConfigParser.getDeviceFileName(xml, "Capture device"));
            // The enum lookup turns the stored "1" into its name "Yes". getDeviceParam returns the
            // raw "1", and a parameter that does not exist gives null.
            Assert.Equal("Yes", XmlGraphConfigParser.getDeviceEnumParamValue(xml, "SL File Writer", "Each day"));
            Assert.Equal("1", XmlGraphConfigParser.getDeviceParam(xml, "SL File Writer", "Each day"));
            Assert.Null(XmlGraphConfigParser.getDeviceParam(xml, "SL File Writer", "Split destination file"));

            // Each edit returns a new XML string, so the calls are chained on the previous result.
            string edited = XmlGraphConfigParser.setDeviceFileName(xml, "SL File Writer", @"D:\rec\a.wmv");
            edited = XmlGraphConfigParser.setDeviceFileTemplate(edited, "SL File Writer", 1, "%Y_%m_%d");
            edited = XmlGraphConfigParser.setGraphName(edited, "AppSLNews_0");
            int type;
            string template;
            XmlGraphConfigParser.getDeviceFileTemplate(edited, "SL File Writer", out type, out template);
            Assert.Equal(1, type);
            Assert.Equal("%Y_%m_%d", template);
            Assert.Equal(@"D:\rec\a.wmv", XmlGraphConfigParser.getDeviceFileName(edited, "SL File Writer"));
            // Editing the file writer must leave the other output device's FileName as it was.
            Assert.Equal("net", XmlGraphConfigParser.getDeviceFileName(edited, "SL RTP/UDP"));
            Assert.Contains("<Graph Name=\"AppSLNews_0\">", edited);

            // what doesn't parse is handed back
            Assert.Equal("<Graph", XmlGraphConfigParser.setDeviceFileName("<Graph", "x", "y"));
            // A get on unparsable XML returns null.
            Assert.Null(XmlGraphConfigParser.getDeviceFileName("<Graph", "x"));
        }
    }
}
