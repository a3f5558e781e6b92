// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the frame FIFO between a
// plug-in's render threads and the host, the host's pool of FIFOs, and the player side that hands
// the frames out in global-shot order, holding at a pause frame and ending at a stop frame.
using System;
using System.Collections.Generic;
using System.Threading;

namespace TitlePluginsInterfaces
{
    public class Fifo
    {
        private readonly Queue<byte[]> _free = new Queue<byte[]>();
        private readonly SortedList<int, byte[]> _ready = new SortedList<int, byte[]>();
        private readonly ManualResetEvent _initializedEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _hasFreeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _hasReadyEvent = new ManualResetEvent(false);
        private readonly EventWaitHandle _readyToGoEvent = new ManualResetEvent(false);
        private int _pauseAtFrame = -1;
        private int _stopAtFrame = -1;
        private int _nextShot = 1;

        public bool Initialized { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public uint Bpps { get; private set; }

        public WaitHandle InitializedEvent { get { return _initializedEvent; } }
        public WaitHandle HasFreeEvent { get { return _hasFreeEvent; } }
        public WaitHandle HasReadyEvent { get { return _hasReadyEvent; } }
        /// <summary>Set by the plug-in once the appearance is rendered.</summary>
        public EventWaitHandle ReadyToGoEvent { get { return _readyToGoEvent; } }

        /// <summary>Allocates fifoSize frame buffers of w*h*bpps bytes.</summary>
        public void Initialize(int fifoSize, uint w, uint h, uint bpps)
        {
            lock (_free)
            {
                _free.Clear();
                _ready.Clear();
                for (int i = 0; i < fifoSize; i++)
                {
                    _free.Enqueue(new byte[w * h * bpps]);
                }
                Width = w;
                Height = h;
                Bpps = bpps;
                Initialized = true;
                UpdateEvents();
            }
            _initializedEvent.Set();
        }

        public void Deinitialize()
        {
            lock (_free)
            {
                _free.Clear();
                _ready.Clear();
                Initialized = false;
                UpdateEvents();
            }
            _initializedEvent.Reset();
            _readyToGoEvent.Reset();
        }

        /// <summary>Takes every ready frame back and starts a new animation at globalShot.</summary>
        public void Reset(int globalShot)
        {
            lock (_free)
            {
                foreach (byte[] buffer in _ready.Values)
                {
                    _free.Enqueue(buffer);
                }
                _ready.Clear();
                _pauseAtFrame = -1;
                _stopAtFrame = -1;
                _nextShot = globalShot + 1;
                UpdateEvents();
            }
            _readyToGoEvent.Reset();
        }

        /// <summary>A free buffer, or null when all are in use (then wait on HasFreeEvent).</summary>
        public void GetFreeBuffer(out byte[] buffer)
        {
            lock (_free)
            {
                buffer = _free.Count > 0 ? _free.Dequeue() : null;
                UpdateEvents();
            }
        }

        public void AddReadyBuffer(byte[] buffer, int globalShot)
        {
            lock (_free)
            {
                _ready[globalShot] = buffer;
                UpdateEvents();
            }
        }

        /// <summary>
        /// The player side: the ready frame of the next global shot (the first after Reset's), so a
        /// frame waits while a lower shot is still rendering. Frames after a pause frame wait until
        /// the pause is lifted; frames after the stop frame are dropped. False when no frame can go now.
        /// </summary>
        public bool GetReadyBuffer(out byte[] buffer, out int globalShot)
        {
            lock (_free)
            {
                buffer = null;
                globalShot = -1;
                while (_ready.Count > 0)
                {
                    int shot = _ready.Keys[0];
                    if (_stopAtFrame >= 0 && shot > _stopAtFrame)
                    {
                        _free.Enqueue(_ready.Values[0]);
                        _ready.RemoveAt(0);
                        continue;
                    }
                    if (shot > _nextShot || (_pauseAtFrame >= 0 && shot > _pauseAtFrame))
                    {
                        break;
                    }
                    buffer = _ready.Values[0];
                    globalShot = shot;
                    _nextShot = shot + 1;
                    _ready.RemoveAt(0);
                    break;
                }
                UpdateEvents();
                return buffer != null;
            }
        }

        /// <summary>Gives a frame taken with GetReadyBuffer back to the free buffers.</summary>
        public void ReleaseBuffer(byte[] buffer)
        {
            lock (_free)
            {
                _free.Enqueue(buffer);
                UpdateEvents();
            }
        }

        /// <summary>The player holds after this frame until UnpauseFrames.</summary>
        public void PauseAtFrame(int frame)
        {
            lock (_free)
            {
                _pauseAtFrame = frame;
                UpdateEvents();
            }
        }

        public void UnpauseFrames()
        {
            lock (_free)
            {
                _pauseAtFrame = -1;
                UpdateEvents();
            }
        }

        /// <summary>The player ends with this frame.</summary>
        public void StopAtFrame(int frame)
        {
            lock (_free)
            {
                _stopAtFrame = frame;
                UpdateEvents();
            }
        }

        public bool IsPaused { get { lock (_free) return _pauseAtFrame >= 0; } }
        public bool IsStoppedAtFrame { get { lock (_free) return _stopAtFrame >= 0; } }

        private void UpdateEvents()
        {
            if (_free.Count > 0) _hasFreeEvent.Set(); else _hasFreeEvent.Reset();
            bool canGo = _ready.Count > 0 && ((_ready.Keys[0] <= _nextShot
                && (_pauseAtFrame < 0 || _ready.Keys[0] <= _pauseAtFrame))
                || (_stopAtFrame >= 0 && _ready.Keys[0] > _stopAtFrame));
            if (canGo) _hasReadyEvent.Set(); else _hasReadyEvent.Reset();
        }
    }

    /// <summary>The host's FIFOs, one per frame size, shared by the plug-ins that use the pool.</summary>
    public class FifoPool
    {
        private readonly int _fifoSize;
        private readonly uint _bpps;
        private readonly List<Fifo> _free = new List<Fifo>();
        private readonly List<Fifo> _used = new List<Fifo>();

        public FifoPool(int fifoSize, uint bpps)
        {
            _fifoSize = fifoSize;
            _bpps = bpps;
        }

        public void GetFifo(uint w, uint h, out Fifo fifo)
        {
            lock (_free)
            {
                fifo = _free.Find(f => f.Width == w && f.Height == h);
                if (fifo != null)
                {
                    _free.Remove(fifo);
                }
                else
                {
                    fifo = new Fifo();
                    fifo.Initialize(_fifoSize, w, h, _bpps);
                }
                _used.Add(fifo);
            }
        }

        public void ReleaseFifo(Fifo fifo)
        {
            lock (_free)
            {
                if (_used.Remove(fifo))
                {
                    fifo.Reset(0);
                    _free.Add(fifo);
                }
            }
        }
    }

    /// <summary>
    /// The host's player of a plug-in's FIFO as the newer plug-ins drive it: a pause or stop at a
    /// frame goes to the FIFO the plug-in renders into, and the plug-in hears of the pause.
    /// </summary>
    public class FifoPlayer
    {
        private readonly TitlePluginBase _plugin;

        public FifoPlayer(TitlePluginBase plugin)
        {
            _plugin = plugin;
        }

        public void PauseAtFrame(int frame)
        {
            Fifo fifo = _plugin.m_regionFifo;
            if (fifo != null)
            {
                fifo.PauseAtFrame(frame);
            }
            _plugin.FifoPlayerPaused(frame);
        }

        public void UnpausedAtFrame(int frame)
        {
            Fifo fifo = _plugin.m_regionFifo;
            if (fifo != null)
            {
                fifo.UnpauseFrames();
            }
            _plugin.FifoPlayerUnpaused(frame);
        }

        public void StopAtFrame(int frame)
        {
            Fifo fifo = _plugin.m_regionFifo;
            if (fifo != null)
            {
                fifo.StopAtFrame(frame);
            }
            _plugin.FifoPlayerStopped(frame);
        }
    }

    /// <summary>Writes a plug-in's log lines to the trace listeners.</summary>
    public class TraceTitleLogger : ITitleLogger
    {
        public void LogText(string text)
        {
            System.Diagnostics.Trace.WriteLine(text);
        }
    }
}
