// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the base of the newer title
// windows. The StoryboardDesc<TSb> fields that a window declares are its storyboards: LoadXaml finds
// them in the template, and SetAnimationFrames plays each channel's storyboard at its frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TitlePluginsInterfaces
{
    /// <summary>
    /// Finds a window's storyboards by reflecting over the StoryboardDesc&lt;TSb&gt; fields of its
    /// type and each base type, binds them to the template's resources in LoadXaml, and indexes the
    /// template's named elements so that SetSeveralParams can set TextBlock texts and Image files
    /// through the control's Dispatcher. SetAnimationFrames keeps one storyboard per channel. When
    /// a channel's type changes, it begins that channel's storyboard and pauses it. For each frame
    /// it then seeks the storyboard to CurrFrame times Constants.s_frameDuration milliseconds, so
    /// frame 3 at 40 ms seeks to 120 ms, and afterwards calls the subclass hooks.
    /// </summary>
    public abstract class TitleWindowBase<TSb> : ITitleParamsWindow
    {
        protected UserControl _titleWndCtrl;
        protected Canvas mainCanvas;

        private readonly Dictionary<string, FrameworkElement> _namedElements = new Dictionary<string, FrameworkElement>();
        private Storyboard[] _currSbs = new Storyboard[0];
        private bool[] _hasCurrType = new bool[0];
        private TSb[] _currTypes = new TSb[0];

        /// <summary>The window's own StoryboardDesc fields, in declaration order.</summary>
        protected List<StoryboardDesc<TSb>> Storyboards
        {
            get
            {
                List<StoryboardDesc<TSb>> list = new List<StoryboardDesc<TSb>>();
                for (Type type = GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        StoryboardDesc<TSb> desc = info.GetValue(this) as StoryboardDesc<TSb>;
                        if (desc != null)
                        {
                            list.Add(desc);
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>Loads the template: mainCanvas, the named elements and the storyboards (a required one must be there with a Duration).</summary>
        public void LoadXaml(string fileName)
        {
            ResetCtrlsInternal();
            _namedElements.Clear();
            UserControl ctrl = TemplateLoader.Load(fileName);
            mainCanvas = ctrl.FindName("mainCanvas") as Canvas;
            if (mainCanvas == null)
            {
                throw new NotSupportedException("There is no <Canvas x:Name='mainCanvas' /> element.");
            }
            List<StoryboardDesc<TSb>> storyboards = Storyboards;
            foreach (StoryboardDesc<TSb> desc in storyboards)
            {
                desc.Sb = ctrl.TryFindResource(desc.ResourceName) as Storyboard;
                if (desc.Required && (desc.Sb == null || !desc.Sb.Duration.HasTimeSpan))
                {
                    throw new NotSupportedException(string.Format("There is no <Storyboard x:Key='{0}' /> resource with a Duration.", desc.ResourceName));
                }
            }
            foreach (FrameworkElement element in TemplateLoader.NamedElements(ctrl))
            {
                if (!_namedElements.ContainsKey(element.Name))
                {
                    _namedElements.Add(element.Name, element);
                }
            }
            _titleWndCtrl = ctrl;
            LoadCtrlsInternal(ctrl, storyboards);
        }

        public void GetUserControl(out UserControl ctrl)
        {
            ctrl = _titleWndCtrl;
        }

        /// <summary>Checks a template: mainCanvas and the storyboards, then the window's own elements.</summary>
        public void CheckXaml(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            absentElements.Clear();
            UserControl ctrl = TemplateLoader.Load(fileName);
            absentElements.Add(new AbsentElementDesc("<Canvas x:Name='mainCanvas' />", ctrl.FindName("mainCanvas") is Canvas, true));
            foreach (StoryboardDesc<TSb> desc in Storyboards)
            {
                Storyboard sb = ctrl.TryFindResource(desc.ResourceName) as Storyboard;
                absentElements.Add(new AbsentElementDesc(string.Format("<Storyboard x:Key='{0}' Duration='...' />", desc.ResourceName),
                    sb != null && sb.Duration.HasTimeSpan, desc.Required));
            }
            CheckXamlInternal(ctrl, absentElements);
            state = PluginState.Good;
            foreach (AbsentElementDesc element in absentElements)
            {
                if (!element.Present && element.Critical)
                {
                    state = PluginState.Error;
                    break;
                }
                if (!element.Present)
                {
                    state = PluginState.Warning;
                }
            }
        }

        public void SetImageFromFile(Image image, string fileName)
        {
            if (image != null)
            {
                image.Source = TemplateLoader.LoadImage(fileName);
            }
        }

        /// <summary>Sets each named TextBlock's text or Image's picture file, on the template's thread.</summary>
        public void SetSeveralParams(Dictionary<string, string> parameters)
        {
            if (_titleWndCtrl == null || parameters == null)
            {
                return;
            }
            if (!_titleWndCtrl.Dispatcher.CheckAccess())
            {
                Dictionary<string, string> copy = new Dictionary<string, string>(parameters);
                _titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => SetSeveralParams(copy)));
                return;
            }
            foreach (KeyValuePair<string, string> param in parameters)
            {
                FrameworkElement element;
                if (!_namedElements.TryGetValue(param.Key, out element))
                {
                    continue;
                }
                if (element is TextBlock)
                {
                    ((TextBlock)element).Text = param.Value;
                }
                else if (element is Image)
                {
                    SetImageFromFile((Image)element, param.Value);
                }
            }
        }

        public bool IsImageParam(string name)
        {
            FrameworkElement element;
            return name != null && _namedElements.TryGetValue(name, out element) && element is Image;
        }

        public TimeSpan GetStoryboardDuration(TSb sbType)
        {
            foreach (StoryboardDesc<TSb> desc in Storyboards)
            {
                if (EqualityComparer<TSb>.Default.Equals(desc.Type, sbType) && desc.Sb != null && desc.Sb.Duration.HasTimeSpan)
                {
                    return desc.Sb.Duration.TimeSpan;
                }
            }
            return TimeSpan.Zero;
        }

        /// <summary>Plays each channel's storyboard at its current frame (one frame = Constants.s_frameDuration).</summary>
        public void SetAnimationFrames(StoryboardState<TSb>[] sbStates)
        {
            if (_currSbs.Length != sbStates.Length)
            {
                _currSbs = new Storyboard[sbStates.Length];
                _hasCurrType = new bool[sbStates.Length];
                _currTypes = new TSb[sbStates.Length];
            }
            for (int i = 0; i < sbStates.Length; i++)
            {
                StoryboardState<TSb> state = sbStates[i];
                if (state == null)
                {
                    continue;
                }
                if (!_hasCurrType[i] || !EqualityComparer<TSb>.Default.Equals(_currTypes[i], state.SbType))
                {
                    // The storyboard that ends is not stopped: it keeps its last frame under the next
                    // one (Stop would put the template's values back, e.g. hide what appeared).
                    OnSbTypeChangedInternal(i);
                    _hasCurrType[i] = true;
                    _currTypes[i] = state.SbType;
                    _currSbs[i] = FindStoryboard(state.SbType);
                    if (_currSbs[i] != null)
                    {
                        _currSbs[i].Begin(mainCanvas, state.Behavior, true);
                        _currSbs[i].Pause(mainCanvas);
                    }
                }
                if (_currSbs[i] != null)
                {
                    _currSbs[i].SeekAlignedToLastTick(mainCanvas,
                        TimeSpan.FromMilliseconds(state.CurrFrame * Constants.s_frameDuration), TimeSeekOrigin.BeginTime);
                }
                SetAnimationFrameInternal(i, state);
            }
            SetAnimationFramesInternal(sbStates);
        }

        private Storyboard FindStoryboard(TSb sbType)
        {
            foreach (StoryboardDesc<TSb> desc in Storyboards)
            {
                if (EqualityComparer<TSb>.Default.Equals(desc.Type, sbType))
                {
                    return desc.Sb;
                }
            }
            return null;
        }

        protected abstract void LoadCtrlsInternal(UserControl ctrl, List<StoryboardDesc<TSb>> storyboards);
        protected abstract void ResetCtrlsInternal();
        protected abstract void CheckXamlInternal(UserControl ctrl, List<AbsentElementDesc> absentElements);
        protected abstract void SetAnimationFramesInternal(StoryboardState<TSb>[] sbStates);
        protected abstract void SetAnimationFrameInternal(int index, StoryboardState<TSb> sbState);
        protected abstract void OnSbTypeChangedInternal(int index);
    }
}
