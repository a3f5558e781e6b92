// Stand-in for the maker's SLMessageQueue2Lib COM type library (the client of its message server),
// which can't be had. The message server is replaced by one inside this process: queues live in
// memory on this machine, keyed by name, and messages move between them for real (send, count,
// take). Only this machine is a host here ("localhost", ".", "127.0.0.1" or its own name); any
// other host has no record on the server. The registration check (ISLRemoteSecurity) always
// answers "not registered". The folder manager lists and creates folders of this machine.
// Only the members that the parts call are declared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SLMessageQueue2Lib
{
    public enum SLMSErrorCode
    {
        SLMSEC_NO_ERROR,
        SLMSEC_DB_RECORD_NOTEXIST,
        SLMSEC_WAIT_TIMEOUT,
        SLMSEC_QUEUE_NOT_FOUND,
        SLMSEC_COM_ERROR
    }

    public enum SLMSMessageType
    {
        SLMSMT_QUERY,
        SLMSMT_ANSWER
    }

    public interface ISLMSQueue
    {
        /// <summary>Sends from this queue, so the receiver sees this queue as the sender's queue.</summary>
        void SendMessage(ref SLMSErrorCode errorCode, ref int resultCode, int msgType, int priority, int answerStatus,
                         string host, string queue, string subject, string body);
        /// <summary>Messages waiting here, and messages sent from here that their receivers have taken.</summary>
        void GetCounts(ref int msgs, ref int acks);
        /// <summary>Takes the oldest waiting message; SLMSEC_WAIT_TIMEOUT when there is none.</summary>
        void GetMessage(ref SLMSErrorCode errorCode, ref int resultCode, ref SLMSMessageType msgType, ref int priority,
                        ref int answerStatus, ref int serialNo, ref int lenTotal, ref string sender, ref string queue,
                        ref string subject, ref string body);
    }

    public interface ISLMSConnection
    {
        /// <summary>Sends without a queue of its own: the receiver sees an empty sender's queue.</summary>
        void SendMessage(ref SLMSErrorCode errorCode, ref int resultCode, int msgType, int priority,
                         string host, string queue, string subject, string body);
        /// <summary>Creates the named queue on this machine, or opens it when it exists already.</summary>
        ISLMSQueue CreateQueue(ref SLMSErrorCode errorCode, ref int resultCode, string queueName);
    }

    public interface ISLRemoteSecurity
    {
        void CheckSoftwareId(string host, uint softwareId, out int registered);
    }

    public interface ISLFolderManager
    {
        /// <summary>Names of the subfolders of path, joined by '|'; the drives when path is empty.</summary>
        void GetFoldersList(string host, string path, ref string foldersList);
        void CreateFolder(string host, string path);
    }

    public class SLMSConnectionClass : ISLMSConnection, ISLRemoteSecurity, ISLFolderManager
    {
        public void SendMessage(ref SLMSErrorCode errorCode, ref int resultCode, int msgType, int priority,
                                string host, string queue, string subject, string body)
        {
            errorCode = MessageServer.Send(null, msgType, priority, 0, host, queue, subject, body);
            resultCode = 0;
        }

        public ISLMSQueue CreateQueue(ref SLMSErrorCode errorCode, ref int resultCode, string queueName)
        {
            resultCode = 0;
            if (string.IsNullOrEmpty(queueName))
            {
                errorCode = SLMSErrorCode.SLMSEC_COM_ERROR;
                return null;
            }
            errorCode = SLMSErrorCode.SLMSEC_NO_ERROR;
            return MessageServer.OpenQueue(queueName);
        }

        /// <summary>No software is registered on any host here.</summary>
        public void CheckSoftwareId(string host, uint softwareId, out int registered)
        {
            registered = 0;
        }

        public void GetFoldersList(string host, string path, ref string foldersList)
        {
            MessageServer.CheckHost(host);
            try
            {
                foldersList = string.IsNullOrEmpty(path)
                    ? string.Join("|", Directory.GetLogicalDrives())
                    : string.Join("|", Directory.GetDirectories(path).Select(Path.GetFileName));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                foldersList = string.Empty;
            }
        }

        public void CreateFolder(string host, string path)
        {
            MessageServer.CheckHost(host);
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>The queues of this machine's message server, shared by every connection in the process.</summary>
    internal static class MessageServer
    {
        private static readonly Dictionary<string, MSQueue> s_queues = new Dictionary<string, MSQueue>(StringComparer.OrdinalIgnoreCase);
        private static int s_lastSerialNo;

        internal static bool IsThisMachine(string host)
        {
            return !string.IsNullOrEmpty(host)
                && (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || host == "." || host == "127.0.0.1"
                    || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase));
        }

        internal static void CheckHost(string host)
        {
            if (!IsThisMachine(host))
                throw new COMException("The message server has no record of host '" + host + "'.");
        }

        internal static MSQueue OpenQueue(string name)
        {
            lock (s_queues)
            {
                MSQueue queue;
                if (!s_queues.TryGetValue(name, out queue))
                {
                    queue = new MSQueue(name);
                    s_queues.Add(name, queue);
                }
                return queue;
            }
        }

        internal static SLMSErrorCode Send(MSQueue from, int msgType, int priority, int answerStatus,
                                           string host, string queueName, string subject, string body)
        {
            if (!IsThisMachine(host))
                return SLMSErrorCode.SLMSEC_DB_RECORD_NOTEXIST;

            MSQueue to;
            lock (s_queues)
            {
                if (queueName == null || !s_queues.TryGetValue(queueName, out to))
                    return SLMSErrorCode.SLMSEC_QUEUE_NOT_FOUND;
                s_lastSerialNo++;
                to.Put(new MSMessage
                {
                    From = from,
                    Type = (SLMSMessageType)msgType,
                    Priority = priority,
                    AnswerStatus = answerStatus,
                    SerialNo = s_lastSerialNo,
                    SenderHost = Environment.MachineName,
                    SenderQueue = from != null ? from.Name : string.Empty,
                    Subject = subject,
                    Body = body
                });
            }
            return SLMSErrorCode.SLMSEC_NO_ERROR;
        }
    }

    internal class MSMessage
    {
        public MSQueue From;
        public SLMSMessageType Type;
        public int Priority, AnswerStatus, SerialNo;
        public string SenderHost, SenderQueue, Subject, Body;
    }

    internal class MSQueue : ISLMSQueue
    {
        private readonly Queue<MSMessage> _messages = new Queue<MSMessage>();
        private int _acks;

        public string Name { get; }

        public MSQueue(string name)
        {
            Name = name;
        }

        internal void Put(MSMessage message)
        {
            lock (_messages)
                _messages.Enqueue(message);
        }

        public void SendMessage(ref SLMSErrorCode errorCode, ref int resultCode, int msgType, int priority, int answerStatus,
                                string host, string queue, string subject, string body)
        {
            errorCode = MessageServer.Send(this, msgType, priority, answerStatus, host, queue, subject, body);
            resultCode = 0;
        }

        public void GetCounts(ref int msgs, ref int acks)
        {
            lock (_messages)
                msgs = _messages.Count;
            acks = _acks;
        }

        public void GetMessage(ref SLMSErrorCode errorCode, ref int resultCode, ref SLMSMessageType msgType, ref int priority,
                               ref int answerStatus, ref int serialNo, ref int lenTotal, ref string sender, ref string queue,
                               ref string subject, ref string body)
        {
            resultCode = 0;
            MSMessage message;
            lock (_messages)
            {
                if (_messages.Count == 0)
                {
                    errorCode = SLMSErrorCode.SLMSEC_WAIT_TIMEOUT;
                    return;
                }
                message = _messages.Dequeue();
            }
            if (message.From != null)
                System.Threading.Interlocked.Increment(ref message.From._acks);

            errorCode = SLMSErrorCode.SLMSEC_NO_ERROR;
            msgType = message.Type;
            priority = message.Priority;
            answerStatus = message.AnswerStatus;
            serialNo = message.SerialNo;
            lenTotal = message.Body != null ? message.Body.Length : 0;
            sender = message.SenderHost;
            queue = message.SenderQueue;
            subject = message.Subject;
            body = message.Body;
        }
    }
}
