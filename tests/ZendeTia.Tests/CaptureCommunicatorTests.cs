/*
 * Tests CaptureCommunicator on the test thread: Initialize with a CaptureInfo, editing by calling
 * Initialize again, Deinitialize, and Run before the station is registered. QueueExists checks a
 * queue from outside by sending it a message and reading the error code. The queue names asserted
 * follow the pattern ZendeTia.host.capture name. The Run test switches the UI culture to ru and
 * back, because the error text it checks is localised.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using SLMessageQueue2Lib;
using Xunit;
using ZendeTia;

namespace ZendeTia.Tests
{
    /// <summary>
    /// A capture panel's communicator: add and edit (Initialize), remove (Deinitialize) and run.
    /// The communicator posts its state to the dispatcher of the thread that made it, so each test
    /// makes one first and lets it work off what was posted.
    /// </summary>
    public class CaptureCommunicatorTests
    {
        private static CaptureCommunicator NewCommunicator()
        {
            // Reading CurrentDispatcher creates this thread's dispatcher before the communicator
            // is built, so what it posts can later be pumped by DoEvents.
            GC.KeepAlive(Dispatcher.CurrentDispatcher);
            return new CaptureCommunicator();
        }

        private static void DoEvents()
        {
            // Queues a Background-priority callback that ends the frame, then pumps. Anything
            // already posted at a higher priority runs before the frame ends.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new SendOrPostCallback(delegate { frame.Continue = false; }), null);
            Dispatcher.PushFrame(frame);
        }

        private static CaptureInfo NewCaptureInfo(string alias, string captureName)
        {
            CaptureInfo captureInfo = new CaptureInfo();
            captureInfo.Alias = alias;
            captureInfo.HostName = "localhost";
            captureInfo.CaptureName = captureName;
            return captureInfo;
        }

        /// <summary>True when a station can send to the queue on this machine's message server.</summary>
        private static bool QueueExists(string queueName)
        {
            SLMSErrorCode errorCode = SLMSErrorCode.SLMSEC_NO_ERROR;
            int resultCode = 0;
            // Only the error code is read; the result code is ignored.
            new SLMSConnectionClass().SendMessage(ref errorCode, ref resultCode, (int)SLMSMessageType.SLMSMT_ANSWER, 0,
                "localhost", queueName, "Answer", "Stop");
            return errorCode == SLMSErrorCode.SLMSEC_NO_ERROR;
        }

        [Fact]
        public void AddedCaptureOpensItsReplyQueue()
        {
            CaptureCommunicator communicator = NewCommunicator();

            Assert.True(communicator.Initialize(NewCaptureInfo("Studio C", "Capture#3")));
            Assert.True(communicator.Initialized);
            Assert.Equal("Studio C", communicator.CaptureInfo.Alias);
            // The queue name is built from the prefix, HostName and CaptureName.
            Assert.True(QueueExists("ZendeTia.localhost.Capture#3"));
        }

        [Fact]
        public void EditKeepsTheQueueOrMovesToTheNewOne()
        {
            CaptureCommunicator communicator = NewCommunicator();
            communicator.Initialize(NewCaptureInfo("Studio D", "Capture#4"));

            // With the same CaptureName, the alias changes and the existing queue is kept.
            Assert.True(communicator.Initialize(NewCaptureInfo("Studio D2", "Capture#4")));
            Assert.Equal("Studio D2", communicator.CaptureInfo.Alias);

            // A new CaptureName moves QueueName to Capture#5 and opens that queue.
            Assert.True(communicator.Initialize(NewCaptureInfo("Studio D2", "Capture#5")));
            Assert.True(communicator.Initialized);
            Assert.Equal("ZendeTia.localhost.Capture#5", communicator.CaptureInfo.QueueName);
            Assert.True(QueueExists("ZendeTia.localhost.Capture#5"));
        }

        [Fact]
        public void RemovedCaptureDropsItsSettings()
        {
            CaptureCommunicator communicator = NewCommunicator();
            communicator.Initialize(NewCaptureInfo("Studio F", "Capture#6"));

            communicator.Deinitialize();

            Assert.False(communicator.Initialized);
            // CaptureInfo stays non-null after Deinitialize; only its Alias is reset to empty.
            Assert.Equal("", communicator.CaptureInfo.Alias);
        }

        [Fact]
        public void RunIsRefusedWhileTheStationIsNotRegistered()
        {
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru");
            try
            {
                CaptureCommunicator communicator = NewCommunicator();
                communicator.Initialize(NewCaptureInfo("Studio G", "Capture#7"));

                // Run returns false at once, but the status and error text arrive through the
                // dispatcher, so they are read only after DoEvents.
                Assert.False(communicator.Run());
                DoEvents();

                Assert.False(communicator.RunState);
                Assert.Equal(CaptureCommunicator.enum_ConnectionStatus.Error,
                    communicator.GetValue(CaptureCommunicator.ConnectionStatusProperty));
                // The expected text is the Russian message, chosen by the UI culture set above.
                Assert.Equal("Программа захвата не зарегистрирована на станции захвата.",
                    communicator.GetValue(CaptureCommunicator.ErrorStateStrProperty));
            }
            finally
            {
                // Restores the culture so later tests on this thread keep their own.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
