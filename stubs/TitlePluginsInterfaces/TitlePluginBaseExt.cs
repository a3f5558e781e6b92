// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the engine of the newer
// plug-ins whose windows derive from TitleWindowBase<TSb>. It creates one TWindow per animation
// thread from the plug-in's template, keeps the storyboard channels and hands out the next buffer.
using System.Collections.Generic;
using System.Threading;

namespace TitlePluginsInterfaces
{
    public abstract class TitlePluginBaseExt<TWindow, TSb> : TitlePluginBase
        where TWindow : TitleWindowBase<TSb>, new()
    {
        private readonly int _sbTypesCount;

        protected TWindow[] _titleWnds;
        /// <summary>What each storyboard channel plays now.</summary>
        protected StoryboardState<TSb>[] _sbStates;
        /// <summary>The storyboards waiting in each channel.</summary>
        protected Queue<QueuedStoryboard<TSb>>[] _storyboardsQueues;
        /// <summary>Each animation thread's copy of the channels for the frame it renders.</summary>
        protected StoryboardState<TSb>[][] _sbStatesForAnimationThread;

        protected TitlePluginBaseExt(int sbTypesCount)
        {
            _sbTypesCount = sbTypesCount;
            _sbStates = new StoryboardState<TSb>[sbTypesCount];
            _storyboardsQueues = new Queue<QueuedStoryboard<TSb>>[sbTypesCount];
            for (int i = 0; i < sbTypesCount; i++)
            {
                _sbStates[i] = new StoryboardState<TSb>();
                _storyboardsQueues[i] = new Queue<QueuedStoryboard<TSb>>();
            }
        }

        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            _titleWnds = new TWindow[processorsNum];
            _sbStatesForAnimationThread = new StoryboardState<TSb>[processorsNum][];
            for (int i = 0; i < processorsNum; i++)
            {
                _sbStatesForAnimationThread[i] = new StoryboardState<TSb>[_sbTypesCount];
                for (int j = 0; j < _sbTypesCount; j++)
                {
                    _sbStatesForAnimationThread[i][j] = new StoryboardState<TSb>();
                }
            }
        }

        protected override void DeinitializeInternal()
        {
            _titleWnds = null;
            _sbStatesForAnimationThread = null;
        }

        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            string xamlFile = GetFullPath(m_xamlFile);
            if (string.IsNullOrEmpty(xamlFile))
            {
                throw new TitlePluginException("{0}: the xaml file isn't selected", Name);
            }
            TWindow wnd = new TWindow();
            wnd.LoadXaml(xamlFile);
            wnd.GetUserControl(out m_titleWndCtrls[titleWndNum]);
            _titleWnds[titleWndNum] = wnd;
        }

        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            if (_titleWnds != null)
            {
                _titleWnds[titleWndNum] = null;
            }
        }

        /// <summary>
        /// The next global shot (region) and a free buffer for it, waiting for one unless the
        /// animation stops (then buffer stays null). When no appearance frames are left, the FIFO
        /// is ready to go.
        /// </summary>
        protected void NextBuffer(ref int region, ref byte[] buffer, int framesLeftOfAppearance)
        {
            buffer = null;
            if (m_animationStopEvent.WaitOne(0))
            {
                return;
            }
            region = ++m_globalShot;
            if (framesLeftOfAppearance == 0)
            {
                m_regionFifo.ReadyToGoEvent.Set();
            }
            while (buffer == null)
            {
                m_regionFifo.GetFreeBuffer(out buffer);
                if (buffer == null
                    && WaitHandle.WaitAny(new WaitHandle[] { m_regionFifo.HasFreeEvent, m_animationStopEvent }) != 0)
                {
                    break;
                }
            }
        }
    }
}
