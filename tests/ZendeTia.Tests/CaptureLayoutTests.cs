/*
 * Reads CaptureCtrl elements from the Layout.xml beside the test assembly and passes them to
 * CaptureCommunicator.Load. One test then saves a capture into a new element and loads it again.
 * Other checks cover the derived queue names, replacing an initialised capture by loading another,
 * and an element with no capture info, which must leave the current capture as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZendeTia;

namespace ZendeTia.Tests
{
    /// <summary>
    /// Layout files: each CaptureCtrl element is handed to the capture's communicator, which reads
    /// its CaptureInfo and opens the capture's queue (the message server is the stand-in).
    /// </summary>
    public class CaptureLayoutTests
    {
        private static XmlElement[] SampleCaptures()
        {
            XmlDocument doc = new XmlDocument();
            // Layout.xml is found through the test assembly's folder, not the working directory,
            // so it must be copied to the output.
            doc.Load(Path.Combine(Path.GetDirectoryName(typeof(CaptureLayoutTests).Assembly.Location), "Layout.xml"));
            // The elements come in document order; the tests take index 0 as Studio A and index 1
            // as Studio B.
            return doc.DocumentElement.GetElementsByTagName("CaptureCtrl").Cast<XmlElement>().ToArray();
        }

        [Fact]
        public void SampleLayoutLoadsAndSavesBack()
        {
            XmlElement[] captures = SampleCaptures();
            CaptureCommunicator communicator = new CaptureCommunicator();

            Assert.True(communicator.Load(captures[1]));
            Assert.True(communicator.Initialized);
            Assert.Equal("Studio B", communicator.CaptureInfo.Alias);
            Assert.Equal("localhost", communicator.CaptureInfo.HostName);
            // CaptureQueueName equals the capture name, while QueueName adds the prefix and the
            // host.
            Assert.Equal("Capture#2", communicator.CaptureInfo.CaptureQueueName);
            Assert.Equal("ZendeTia.localhost.Capture#2", communicator.CaptureInfo.QueueName);

            XmlDocument saved = new XmlDocument();
            XmlElement element = saved.CreateElement("CaptureCtrl");
            // Save fills an element that belongs to the given document but is never attached to
            // it, and Load reads it as it is.
            communicator.Save(element, saved);
            CaptureCommunicator reloaded = new CaptureCommunicator();

            Assert.True(reloaded.Load(element));
            Assert.Equal("Studio B", reloaded.CaptureInfo.Alias);
            Assert.Equal("localhost", reloaded.CaptureInfo.HostName);
            Assert.Equal("Capture#2", reloaded.CaptureInfo.CaptureName);
        }

        [Fact]
        public void LoadReplacesAnInitializedCapture()
        {
            XmlElement[] captures = SampleCaptures();
            CaptureCommunicator communicator = new CaptureCommunicator();
            communicator.Load(captures[0]);

            // Loading over an initialised capture returns true and takes the new values.
            Assert.True(communicator.Load(captures[1]));
            Assert.True(communicator.Initialized);
            Assert.Equal("Studio B", communicator.CaptureInfo.Alias);
            Assert.Equal("Capture#2", communicator.CaptureInfo.CaptureName);
        }

        [Fact]
        public void ElementWithoutCaptureInfoChangesNothing()
        {
            CaptureCommunicator communicator = new CaptureCommunicator();
            communicator.Load(SampleCaptures()[0]);

            // A bare element returns false, and the earlier Studio A capture stays initialised.
            Assert.False(communicator.Load(new XmlDocument().CreateElement("CaptureCtrl")));
            Assert.True(communicator.Initialized);
            Assert.Equal("Studio A", communicator.CaptureInfo.Alias);
        }
    }
}
