/*
 * Drives a WPF title overlay that shows team and player data from a XAML template and steps its
 * storyboards frame by frame. CheckXamlInternal loads a template and grades it by which named
 * elements and storyboard resources it has. LoadCtrlsInternal binds a loaded control: it collects
 * elements and ImageBrush resources named "Team_<key>" into three dictionaries and caches the
 * three storyboards and their durations. ResetCtrlsInternal drops those references again. The
 * setters write values into the bound elements, marshalling onto the control's dispatcher when
 * called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using TitlePluginsInterfaces;

namespace PlayerInfoPluginNS
{
    /// <summary>
    /// The dictionaries, element references and storyboards below are filled by LoadCtrlsInternal
    /// and stay null or empty until it has run, which is why each setter checks them for null
    /// first.
    /// </summary>
    public class PlayerInfoWindow : TitleWindowBase
    {
        #region Nested enums
        /// <summary>
        /// Типы анимаци собственно заголовка
        /// </summary>
        public enum TitleWindowAnimationState
        {
            /// <summary>
            /// остановка анимации
            /// </summary>
            Stopped,
            /// <summary>
            /// анимация появления на экране
            /// </summary>
            Appearance,
            /// <summary>
            /// анимация скрытия окна
            /// </summary>
            Disappearance,
            /// <summary>
            /// бездействие - ни появление, ни скрытие
            /// </summary>
            Idle
        }

        /// <summary>
        /// Типы использованных в XAML-файле раскадровок
        /// </summary>
        public enum TitleWindowStoryboardTypes
        {
            /// <summary>
            /// For this value SetAnimationFrame sets the current storyboard to null, so no frames
            /// are seeked.
            /// </summary>
            Stopped,
            AppearanceSb,
            DisappearanceSb,
            IdleSb
        }
        #endregion


        #region Fields
        // Dictionary for found named TextBlocks starting with "Team_"
        Dictionary<string, TextBlock> teamsNamedBlocks = new Dictionary<string, TextBlock>();

        // Dictionary for found named Images starting with "Team_"
        Dictionary<string, Image> teamsNamedImages = new Dictionary<string, Image>();

        // Dictionary for found named ImageBrush resources starting with "Team_"
        Dictionary<string, ImageBrush> teamsNamedImageBrushes = new Dictionary<string, ImageBrush>();

        // Префикс имени команды
        const string c_teamPrefix = "Team";

        // Продолжительность раскадровок - прочитаем из файла-разметки
        private TimeSpan m_appearanceSbDuration;
        private TimeSpan m_disappearanceSbDuration;
        private TimeSpan m_idleSbDuration;
        // Кадры могут рассматриваться как 50 FPS => кадр имеет продолжительность 1/50 = 20 ms 
        private int m_oneFrameTime = 20; // milliseconds

        // Текущие раскадровка и кадр
        private TitleWindowStoryboardTypes m_currSbType = TitleWindowStoryboardTypes.Stopped;
        /// <summary>
        /// Storyboard driven by SetAnimationFrame. It is one of appearanceSB, disappearanceSB or
        /// idleSB, or null for Stopped.
        /// </summary>
        private Storyboard m_currSB = null;
        /// <summary>
        /// Last frame number passed to SetAnimationFrame. When the storyboard type changes,
        /// OnSbTypeChanged continues stepping from here to the end of the old storyboard.
        /// </summary>
        private int m_currSBFrame = 0;

        // Элементы разметки
        private TextBlock teamName = null;
        private TextBlock teamShortName = null;
        private Image teamLogo = null;

        // Раскадровки из разметки
        private Storyboard appearanceSB = null;
        private Storyboard disappearanceSB = null;
        private Storyboard idleSB = null;


        // Имя файла с логотипом команды
        private string m_teamLogoFile = string.Empty;


        // Связь с ControlCtrl графического интерфейса "root"-плагина
        TitlePluginBase m_parentTitlePlugin = null;
        #endregion fields


        #region Конструкторы
        /// <summary>
        /// The plugin is kept so that SetTeamParam can resolve image file names through its
        /// GetFullPath. Without it, image and brush updates are skipped.
        /// </summary>
        public PlayerInfoWindow(TitlePluginBase plugin)
            : base()
        {
            this.m_parentTitlePlugin = plugin;
        }
        #endregion


        #region Properties
        /// <summary>
        /// These are read from the Duration attributes in LoadCtrlsInternal and are zero until
        /// then. OnSbTypeChanged divides them by the 20 ms frame time to find a storyboard's last
        /// frame.
        /// </summary>
        public TimeSpan AppearanceSbDuration { get { return m_appearanceSbDuration; } }
        public TimeSpan DisappearanceSbDuration { get { return m_disappearanceSbDuration; } }
        public TimeSpan IdleSbDuration { get { return m_idleSbDuration; } }

        public TitlePluginBase ParentTitlePlugin { get { return m_parentTitlePlugin; } }

        /// <summary>
        /// Wraps the TextBlock named exactly TeamName. That name has no underscore, so it never
        /// lands in the "Team_" dictionaries and is reachable only through this property.
        /// </summary>
        public string TeamName
        {
            get
            {
                try
                {
                    if (this.teamName != null)
                    {
                        // From a thread other than the control's, the read runs synchronously on
                        // the control's dispatcher at Send priority and its result is cast back to
                        // string.
                        if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
                        {
                            return (string)m_titleWndCtrl.Dispatcher.Invoke(DispatcherPriority.Send,
                                                                new DispatcherOperationCallback(
                                                                        delegate
                                                                        {
                                                                            return this.teamName.Text;
                                                                        }
                                                                    ),
                                                                null);
                        }
                        else
                        {
                            return this.teamName.Text;
                        }
                    }
                    else
                    {
                        // The empty string is returned both when no template element is bound and
                        // when the read throws.
                        return string.Empty;
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            set
            {
                if (this.teamName != null)
                {
                    try
                    {
                        if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
                        {
                            // Writes from another thread are queued and return at once, so the
                            // text changes later. value is passed as callback state, but the
                            // delegate uses the captured variable instead. An exception inside the
                            // delegate is raised on the dispatcher, not caught here.
                            m_titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                        new SendOrPostCallback(
                                                                delegate
                                                                {
                                                                    this.teamName.Text = value;
                                                                }
                                                            ),
                                                        value);
                        }
                        else
                        {
                            this.teamName.Text = value;
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Same read and write routing as TeamName, for the TextBlock named TeamShortName.
        /// </summary>
        public string TeamShortName
        {
            get
            {
                try
                {
                    if (this.teamShortName != null)
                    {
                        if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
                        {
                            return (string)m_titleWndCtrl.Dispatcher.Invoke(DispatcherPriority.Send,
                                                                new DispatcherOperationCallback(
                                                                        delegate
                                                                        {
                                                                            return this.teamShortName.Text;
                                                                        }
                                                                    ),
                                                                null);
                        }
                        else
                        {
                            return this.teamShortName.Text;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            set
            {
                if (this.teamShortName != null)
                {
                    try
                    {
                        if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
                        {
                            m_titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                        new SendOrPostCallback(
                                                                delegate
                                                                {
                                                                    this.teamShortName.Text = value;
                                                                }
                                                            ),
                                                        value);
                        }
                        else
                        {
                            this.teamShortName.Text = value;
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Returns the last file name stored by setTeamLogo, or the empty string before any
        /// successful call.
        /// </summary>
        public string TeamLogoFile
        {
            get
            {
                return m_teamLogoFile;
            }
        }
        #endregion Properties
        
        
        #region Publics
        /// <summary>
        /// Loads the image at fileName into the TeamLogo Image and remembers the name; nothing
        /// happens when the template has no TeamLogo. fileName goes straight into the Uri
        /// constructor, so it must be an absolute path or URI. A relative name such as "logo.png"
        /// throws UriFormatException.
        /// </summary>
        public void setTeamLogo(string fileName)
        {
            if (teamLogo != null)
            {
                // Off-thread callers are detected here by comparing dispatcher objects, not
                // threads. The load is then queued to the control's dispatcher.
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher != Dispatcher.CurrentDispatcher)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                new SendOrPostCallback(
                                                        delegate
                                                        {
                                                            BitmapImage src = new BitmapImage();
                                                            src.BeginInit();
                                                            src.UriSource = new Uri(fileName);
                                                            src.EndInit();
                                                            teamLogo.Source = src as ImageSource;
                                                        }
                                                    ),
                                                null);
                }
                else
                {
                    BitmapImage bm = new BitmapImage();
                    bm.BeginInit();
                    bm.UriSource = new Uri(fileName);
                    bm.EndInit();
                    teamLogo.Source = bm as ImageSource;
                }
                // On the queued path the name is stored before the image is loaded, and a failure
                // inside the delegate does not undo it. On the direct path this method has no try
                // block, so an exception from Uri or BitmapImage reaches the caller and the stored
                // name stays unchanged.
                m_teamLogoFile = fileName;
            }
        }

        /// <summary>
        /// Writes number, name, short name and role into the TextBlocks with those fixed names, and
        /// the photo file into the Image PlayerPhoto, through base helpers that look elements up by
        /// name. Off-thread, all five writes run in one dispatcher callback after this method has
        /// returned.
        /// </summary>
        public void setPlayersParams(string name, string shortName, string number, string position, string fileName)
        {
            try
            {
                // The catch below covers only work done on this thread, including queuing.
                // Exceptions thrown inside the queued delegate surface on the dispatcher.
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                new SendOrPostCallback(
                                                        delegate
                                                        {
                                                            base.SetTextBlockText("PlayerNumber", number);
                                                            base.SetTextBlockText("PlayerName", name);
                                                            base.SetTextBlockText("PlayerShortName", shortName);
                                                            base.SetTextBlockText("PlayerRole", position);
                                                            base.SetImage("PlayerPhoto", fileName);
                                                        }
                                                    ),
                                                null);
                }
                else
                {
                    base.SetTextBlockText("PlayerNumber", number);
                    base.SetTextBlockText("PlayerName", name);
                    base.SetTextBlockText("PlayerShortName", shortName);
                    base.SetTextBlockText("PlayerRole", position);
                    base.SetImage("PlayerPhoto", fileName);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Applies each key/value pair to every matching "Team_" element, where the key is the part
        /// of the element name after "Team_", so one key can update an Image, an ImageBrush and a
        /// TextBlock at once. Example: {"Logo": "logo.png", "Name": "Red"} loads
        /// GetFullPath("logo.png") into Team_Logo and sets Team_Name to "Red". Keys with no
        /// matching element are ignored.
        /// </summary>
        public void SetTeamParam(Dictionary<string, string> keyValueDict)
        {
            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                new SendOrPostCallback(
                                                        delegate
                                                        { 
                                                            foreach (string teamParam in keyValueDict.Keys)
                                                            {
                                                                // Each image load has its own try block, so a bad
                                                                // file skips only that element and the remaining
                                                                // keys are still applied.
                                                                if (teamsNamedImages.ContainsKey(teamParam) && teamsNamedImages[teamParam] != null && m_parentTitlePlugin != null)
                                                                {
                                                                    try
                                                                    {
                                                                        string fileName = m_parentTitlePlugin.GetFullPath(keyValueDict[teamParam]);
                                                                        BitmapImage src = new BitmapImage();
                                                                        src.BeginInit();
                                                                        src.UriSource = new Uri(fileName);
                                                                        src.EndInit();
                                                                        teamsNamedImages[teamParam].Source = src as ImageSource;
                                                                    }
                                                                    catch
                                                                    { }
                                                                }
                                                                if (teamsNamedImageBrushes.ContainsKey(teamParam) && teamsNamedImageBrushes[teamParam] != null && m_parentTitlePlugin != null)
                                                                {
                                                                    try
                                                                    {
                                                                        string fileName = m_parentTitlePlugin.GetFullPath(keyValueDict[teamParam]);
                                                                        BitmapImage src = new BitmapImage();
                                                                        src.BeginInit();
                                                                        src.UriSource = new Uri(fileName);
                                                                        src.EndInit();
                                                                        teamsNamedImageBrushes[teamParam].ImageSource = src as ImageSource;
                                                                    }
                                                                    catch
                                                                    { }
                                                                }
                                                                if (teamsNamedBlocks.ContainsKey(teamParam) && teamsNamedBlocks[teamParam] != null)
                                                                {
                                                                    // The text path rebuilds the element name as "Team_"
                                                                    // plus the key and passes it to the base helper,
                                                                    // rather than using the TextBlock stored in the
                                                                    // dictionary.
                                                                    string elementName = string.Format("{0}_{1}", c_teamPrefix, teamParam);
                                                                    base.SetTextBlockText(elementName, keyValueDict[teamParam]);
                                                                }
                                                            }
                                                        }
                                                    ),
                                                null);
                }
                else
                {
                    // This same-thread branch repeats the dispatcher branch step for step, so a
                    // change to one must be made to the other.
                    foreach (string teamParam in keyValueDict.Keys)
                    {
                        if (teamsNamedImages.ContainsKey(teamParam) && teamsNamedImages[teamParam] != null && m_parentTitlePlugin != null)
                        {
                            try
                            {
                                string fileName = m_parentTitlePlugin.GetFullPath(keyValueDict[teamParam]);
                                BitmapImage src = new BitmapImage();
                                src.BeginInit();
                                src.UriSource = new Uri(fileName);
                                src.EndInit();
                                teamsNamedImages[teamParam].Source = src as ImageSource;
                            }
                            catch
                            { }
                        }
                        if (teamsNamedImageBrushes.ContainsKey(teamParam) && teamsNamedImageBrushes[teamParam] != null && m_parentTitlePlugin != null)
                        {
                            try
                            {
                                string fileName = m_parentTitlePlugin.GetFullPath(keyValueDict[teamParam]);
                                BitmapImage src = new BitmapImage();
                                src.BeginInit();
                                src.UriSource = new Uri(fileName);
                                src.EndInit();
                                teamsNamedImageBrushes[teamParam].ImageSource = src as ImageSource;
                            }
                            catch
                            { }
                        }
                        if (teamsNamedBlocks.ContainsKey(teamParam) && teamsNamedBlocks[teamParam] != null)
                        {
                            string elementName = string.Format("{0}_{1}", c_teamPrefix, teamParam);
                            base.SetTextBlockText(elementName, keyValueDict[teamParam]);
                        }
                    }
                }
            }
            catch
            { }
        }
        #endregion Publics


        #region Enumerators
        /// <summary>
        /// Найдем все TextBlock-компоненты с именем, начинающимся с префикса c_teamPrefix
        /// </summary>
        /// <param name="obj">
        /// Корневой элемент - обычно холст с идентификаторм mainCanvas
        /// </param>
        private void EnumAllTeamsTextBlocks(DependencyObject obj)
        {
            // Walks the whole visual tree below obj depth-first. Split with a limit of 2 keeps
            // later underscores in the key: "Team_Logo_Big" is stored as "Logo_Big". The prefix
            // match ignores case, so "team_Score" is stored as "Score", while "TeamName" (no
            // underscore) and "MyTeam_X" (prefix "MyTeam") are skipped. When two elements share a
            // key, the first one found is kept.
            if (obj == null) return;

            Char[] separator = { '_' };
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is TextBlock)
                    {
                        TextBlock textBlock = child as TextBlock;
                        if (textBlock != null &&
                            !string.IsNullOrEmpty(textBlock.Name) &&
                            !_restrictedNames.Contains(textBlock.Name) &&
                            textBlock.Name.Contains(c_teamPrefix))
                        {
                            string[] strs = textBlock.Name.Split(separator, 2);
                            if (strs.Length == 2 &&
                                string.Compare(strs[0], c_teamPrefix, true) == 0 &&
                                !teamsNamedBlocks.ContainsKey(strs[1]))
                            {
                                teamsNamedBlocks.Add(strs[1], textBlock);
                            }
                        }
                    }
                    // Recursion goes into every child, TextBlocks included, so matches nested at
                    // any depth are found.
                    EnumAllTeamsTextBlocks(child);
                }
            }
        }

        /// <summary>
        /// Same depth-first walk and split rule as EnumAllTeamsTextBlocks, but for Image elements.
        /// Each stored Image gets high-quality bitmap scaling so resized pictures render smoothly.
        /// </summary>
        private void EnumAllTeamsImages(DependencyObject obj)
        {
            if (obj == null) return;

            Char[] separator = { '_' };
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is Image)
                    {
                        Image image = child as Image;
                        if (image != null && !string.IsNullOrEmpty(image.Name) && !_restrictedNames.Contains(image.Name) && image.Name.Contains(c_teamPrefix))
                        {
                            // Every candidate name is added to _restrictedNames before it is
                            // split. Later in LoadCtrlsInternal, EnumAllTeamsImageBrushes then
                            // skips any resource whose key equals one of these names.
                            _restrictedNames.Add(image.Name);
                            string[] strs = image.Name.Split(separator, 2);
                            if (strs.Length == 2 && string.Compare(strs[0], c_teamPrefix, true) == 0 && !teamsNamedImages.ContainsKey(strs[1]))
                            {
                                teamsNamedImages.Add(strs[1], image);
                                RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
                            }
                        }
                    }
                    EnumAllTeamsImages(child);
                }
            }
        }

        /// <summary>
        /// Scans only the control's own Resources, not the resources of child elements. Each
        /// ImageBrush keyed "Team_&lt;key&gt;" is stored under &lt;key&gt; with the same split
        /// rule. The key is compared through ToString, so a non-string key is matched by its text
        /// form.
        /// </summary>
        private void EnumAllTeamsImageBrushes(UserControl ctrl)
        {
            if (ctrl == null) return;

            Char[] separator = { '_' };
            foreach (System.Collections.DictionaryEntry entryResource in ctrl.Resources)
            {
                if (entryResource.Value is ImageBrush)
                {
                    ImageBrush imgBrush = entryResource.Value as ImageBrush;
                    string strName = entryResource.Key.ToString();
                    if (!_restrictedNames.Contains(strName) && strName.Contains(c_teamPrefix))
                    {
                        _restrictedNames.Add(strName);
                        string[] strs = strName.Split(separator, 2);
                        if (strs.Length == 2 && string.Compare(strs[0], c_teamPrefix, true) == 0 && !teamsNamedImageBrushes.ContainsKey(strs[1]))
                        {
                            teamsNamedImageBrushes.Add(strs[1], imgBrush);
                        }
                    }
                }
            }
        }
        #endregion Enumerators

        
        #region Animation methods
        /// <summary>
        /// Runs the appearance storyboard freely on mainCanvas, outside the frame stepping of
        /// SetAnimationFrame. It is begun as controllable, which is what lets StopPreviewAnimation
        /// stop it.
        /// </summary>
        public void StartPreviewAnimation()
        {
            if (appearanceSB != null)
            {
                appearanceSB.Begin(mainCanvas, true);
            }
        }

        public void StopPreviewAnimation()
        {
            if (appearanceSB != null)
            {
                appearanceSB.Stop(mainCanvas);
            }
        }

        /// <summary>
        /// Finishes the storyboard being replaced. The last frame is its duration divided by the 20
        /// ms frame time; it then seeks each frame from the last requested one up to that frame and
        /// stops it. Example: a 2 s appearance storyboard left at frame 40 gives lastSBFrame 2000 /
        /// 20 = 100, so frames 40 through 100 are seeked.
        /// </summary>
        private void OnSbTypeChanged()
        {
            int lastSBFrame = 0;
            if (m_currSB != null)
            {
                if (m_currSB == appearanceSB)
                {
                    // The cast truncates, so a duration that is not a multiple of 20 ms ends on
                    // the last whole frame: 1010 ms gives frame 50, at 1000 ms.
                    lastSBFrame = (int)(AppearanceSbDuration.TotalMilliseconds / m_oneFrameTime);
                }
                else if (m_currSB == disappearanceSB)
                {
                    lastSBFrame = (int)(DisappearanceSbDuration.TotalMilliseconds / m_oneFrameTime);
                }
                else if (m_currSB == idleSB)
                {
                    lastSBFrame = (int)(IdleSbDuration.TotalMilliseconds / m_oneFrameTime);
                }

                // Each intermediate frame is sought in turn rather than jumping straight to the
                // end time.
                for (int frNum = m_currSBFrame; frNum <= lastSBFrame; frNum++)
                {
                    m_currSB.SeekAlignedToLastTick(mainCanvas, new TimeSpan(0, 0, 0, 0, frNum * m_oneFrameTime), TimeSeekOrigin.BeginTime);
                }
                m_currSB.Stop();
            }
        }

        /// <summary>
        /// Shows frame frameNum of the storyboard sbType, one frame being 20 ms, so frame 25 is 500
        /// ms from the start. Switching type first runs the old storyboard to its end through
        /// OnSbTypeChanged. It then begins the new one and pauses it at once, so it moves only
        /// through the seeks below.
        /// </summary>
        public void SetAnimationFrame(TitleWindowStoryboardTypes sbType, int frameNum)
        {
            // new type of storyboard
            if (m_currSbType != sbType)
            {
                OnSbTypeChanged();
                m_currSbType = sbType;
                switch (sbType)
                {
                    case TitleWindowStoryboardTypes.AppearanceSb:
                        m_currSB = appearanceSB;
                        break;
                    case TitleWindowStoryboardTypes.DisappearanceSb:
                        m_currSB = disappearanceSB;
                        break;
                    case TitleWindowStoryboardTypes.IdleSb:
                        m_currSB = idleSB;
                        break;
                    case TitleWindowStoryboardTypes.Stopped:
                        m_currSB = null;
                        break;
                }
                if (m_currSB != null)
                {
                    // Begun as controllable on mainCanvas, which the Pause and the seeks on the
                    // same object require. SnapshotAndReplace takes over properties animated by an
                    // earlier animation.
                    m_currSB.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    m_currSB.Pause(mainCanvas);
                }
            }
            
            // the same type of storyboard 
            m_currSBFrame = frameNum;
            // Every call replays frames 0 to frameNum, so the cost grows with the frame number:
            // frame 100 means 101 seeks. For Stopped, m_currSB is null and the loop does nothing,
            // though the frame number is still stored above.
            for (int frNum = 0; frNum <= m_currSBFrame && m_currSB != null; frNum++)
            {
                m_currSB.SeekAlignedToLastTick(mainCanvas, new TimeSpan(0, 0, 0, 0, frNum * m_oneFrameTime), TimeSeekOrigin.BeginTime);
            }
        }
        #endregion Animation Methods


        #region Absracts Implementations
        /// <summary>
        /// Loads a template from fileName without binding it. For each expected element or resource
        /// it adds an entry saying whether it is present and whether its absence is critical, then
        /// derives state from that list. Team and player elements are optional; mainCanvas, the
        /// three storyboards and their Duration attributes are critical.
        /// </summary>
        protected override void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            // default state of plugin
            state = PluginState.Error;
            absentElements.Clear();

            // load Xaml file
            using (StreamReader sr = new StreamReader(fileName))
            {
                ParserContext context = new ParserContext();
                // The base URI is the template's directory with a trailing backslash, so relative
                // paths inside the XAML resolve against that folder. Without the backslash, the
                // last folder name would be treated as a file and dropped when resolving.
                context.BaseUri = new Uri(Path.GetDirectoryName(fileName) + "\\");
                // A root that is not a UserControl gives null and Error. A XAML parse exception is
                // not caught here and propagates to the caller.
                UserControl top = System.Windows.Markup.XamlReader.Load(sr.BaseStream, context) as UserControl;
                if (top == null)
                {
                    state = PluginState.Error;
                    return;
                }
                // FindName returns null for a missing name, and the as-cast also yields null for
                // an element of another type. A TextBox named TeamName therefore counts as absent.
                if ((top.FindName("TeamName") as TextBlock) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='TeamName' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='TeamName' />", false, false));
                if ((top.FindName("TeamShortName") as TextBlock) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='TeamShortName' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='TeamShortName' />", false, false));
                if ((top.FindName("TeamLogo") as Image) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<Image x:Name='TeamLogo' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<Image x:Name='TeamLogo' />", false, false));

                if ((top.FindName("PlayerName") as TextBlock) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerName' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerName' />", false, false));
                if ((top.FindName("PlayerShortName") as TextBlock) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerShortName' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerShortName' />", false, false));
                if ((top.FindName("PlayerNumber") as TextBlock) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerNumber' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerNumber' />", false, false));
                if ((top.FindName("PlayerRole") as TextBlock) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerRole' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<TextBlock x:Name='PlayerRole' />", false, false));
                if ((top.FindName("PlayerPhoto") as Image) != null) // critical=false
                    absentElements.Add(new AbsentElementDesc(@"<Image x:Name='PlayerPhoto' />", true, false));
                else
                    absentElements.Add(new AbsentElementDesc(@"<Image x:Name='PlayerPhoto' />", false, false));

                // mainCanvas is the only critical element. It is the root of the "Team_" scans and
                // the target of every storyboard call.
                if ((top.FindName("mainCanvas") as Canvas) != null) // critical=true
                    absentElements.Add(new AbsentElementDesc(@"<Canvas x:Name='mainCanvas' />", true, true));
                else
                    absentElements.Add(new AbsentElementDesc(@"<Canvas x:Name='mainCanvas' />", false, true));

                // AppearanceSb
                Storyboard SB = null;
                try
                {
                    // FindResource throws when the key is absent, so the catch turns a missing
                    // resource into null.
                    SB = top.FindResource("AppearanceStoryboard") as Storyboard;
                }
                catch
                { SB = null; }
                if (SB != null) // critical=true
                {
                    absentElements.Add(new AbsentElementDesc(@"<Storyboard x:Name='AppearanceStoryboard' />", true, true));
                    // Duration is checked only for a storyboard that exists. A missing storyboard
                    // adds one entry; a found one adds two.
                    if (SB.Duration.HasTimeSpan) // critical=true
                        absentElements.Add(new AbsentElementDesc(@"Duration in <Storyboard x:Name='AppearanceStoryboard' />", true, true));
                    else
                        absentElements.Add(new AbsentElementDesc(@"Duration in <Storyboard x:Name='AppearanceStoryboard' />", false, true));
                }
                else // critical=true
                    absentElements.Add(new AbsentElementDesc(@"<Storyboard x:Name='AppearanceStoryboard' />", false, true));

                // DisappearanceSb
                try
                {
                    SB = top.FindResource("DisappearanceStoryboard") as Storyboard;
                }
                catch
                { SB = null; }
                if (SB != null) // critical=true
                {
                    absentElements.Add(new AbsentElementDesc(@"<Storyboard x:Name='DisappearanceStoryboard' />", true, true));
                    if (SB.Duration.HasTimeSpan) // critical=true
                        absentElements.Add(new AbsentElementDesc(@"Duration in <Storyboard x:Name='DisappearanceStoryboard' />", true, true));
                    else
                        absentElements.Add(new AbsentElementDesc(@"Duration in <Storyboard x:Name='DisappearanceStoryboard' />", false, true));
                }
                else
                {
                    absentElements.Add(new AbsentElementDesc(@"<Storyboard x:Name='DisappearanceStoryboard' />", false, true));
                }

                // IdleSb - drawings between AppearanceSb and DisappearanceSb actions
                try
                {
                    SB = top.FindResource("IdleStoryboard") as Storyboard;
                }
                catch
                { SB = null; }
                if (SB != null) // critical=true
                {
                    absentElements.Add(new AbsentElementDesc(@"<Storyboard x:Name='IdleStoryboard' />", true, true));
                    if (!SB.Duration.HasTimeSpan) // critical=true
                        absentElements.Add(new AbsentElementDesc(@"Duration in <Storyboard x:Name='IdleStoryboard' />", false, true));
                    else
                        absentElements.Add(new AbsentElementDesc(@"Duration in <Storyboard x:Name='IdleStoryboard' />", true, true));
                }
                else // critical=true
                    absentElements.Add(new AbsentElementDesc(@"<Storyboard x:Name='IdleStoryboard' />", false, true));

                // Check for critical elements
                // if all ok then state=PluginState.Good; else if exists not critical element then state=PluginState.Ok; other state=PluginState.Error;
                state = PluginState.Good;
                // A missing critical entry sets Error and stops the loop; otherwise any missing
                // optional entry lowers Good to Ok. Example: missing TeamLogo alone gives Ok,
                // while missing TeamLogo and IdleStoryboard gives Error, in either order.
                foreach (AbsentElementDesc el in absentElements)
                {
                    if (el.Critical && !el.Present) // critical=true
                    {
                        state = PluginState.Error;
                        break;
                    }
                    if (!el.Present) // critical=false
                    {
                        state = PluginState.Ok;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the restricted-name list empty. The only names excluded from the "Team_" scans
        /// are those that EnumAllTeamsImages and EnumAllTeamsImageBrushes add themselves.
        /// </summary>
        protected override void FillRestrictedNames()
        {
            base._restrictedNames.Clear();
        }

        /// <summary>
        /// Binds a loaded template: it collects the "Team_" elements and brushes, finds the fixed
        /// team elements, and requires the three storyboards, each with a Duration. These are the
        /// same conditions CheckXamlInternal marks as critical. NotSupportedException is thrown for
        /// the first one missing, after the dictionaries have already been filled.
        /// </summary>
        protected override void LoadCtrlsInternal(UserControl ctrl)
        {
            if (ctrl == null)
            {
                throw new NotSupportedException();
            }
            // Order matters. Images are scanned before brushes so that names recorded by
            // EnumAllTeamsImages are already in _restrictedNames when EnumAllTeamsImageBrushes
            // checks resource keys. The tree walks start at the base field mainCanvas, while names
            // and resources are looked up on ctrl.
            EnumAllTeamsTextBlocks(mainCanvas);
            EnumAllTeamsImages(mainCanvas);
            EnumAllTeamsImageBrushes(ctrl);

            this.teamName = ctrl.FindName("TeamName") as TextBlock;
            this.teamShortName = ctrl.FindName("TeamShortName") as TextBlock;
            this.teamLogo = ctrl.FindName("TeamLogo") as Image;
            if (this.teamLogo != null)
            {
                RenderOptions.SetBitmapScalingMode(this.teamLogo, BitmapScalingMode.HighQuality);
            }

            // Find AppearanceStoryboard
            try
            {
                appearanceSB = ctrl.FindResource("AppearanceStoryboard") as Storyboard;
            }
            catch
            { appearanceSB = null; }
            if (appearanceSB == null)
            {
                throw new NotSupportedException(@"There is no <Storyboard x:Name='AppearanceStoryboard' /> resource.");
            }

            // Check the appearanceSB duration for defined
            if (!appearanceSB.Duration.HasTimeSpan)
            {
                throw new NotSupportedException(@"There is no 'Duration' attribute in <Storyboard x:Name='AppearanceStoryboard' />.");
            }

            // Find DisappearanceStoryboard
            try
            {
                disappearanceSB = ctrl.FindResource("DisappearanceStoryboard") as Storyboard;
            }
            catch
            { disappearanceSB = null; }
            if (disappearanceSB == null)
            {
                throw new NotSupportedException(@"There is no <Storyboard x:Name='DisappearanceStoryboard' /> resource.");
            }
            // Check the disappearanceSB duration for defined
            if (!disappearanceSB.Duration.HasTimeSpan)
            {
                throw new NotSupportedException(@"There is no 'Duration' attribute in <Storyboard x:Name='DisappearanceStoryboard' />.");
            }

            // Find IdleStoryboard
            try
            {
                idleSB = ctrl.FindResource("IdleStoryboard") as Storyboard;
            }
            catch
            { idleSB = null; }
            if (idleSB == null)
            {
                throw new NotSupportedException(@"There is no <Storyboard x:Name='IdleStoryboard' /> resource.");
            }
            // Check the IdleSb duration for defined
            if (!idleSB.Duration.HasTimeSpan)
            {
                throw new NotSupportedException(@"There is no 'Duration' attribute in <Storyboard x:Name='IdleStoryboard' />.");
            }

            // Продолжительность раскадровок
            this.m_appearanceSbDuration = appearanceSB.Duration.TimeSpan;
            this.m_disappearanceSbDuration = disappearanceSB.Duration.TimeSpan;
            this.m_idleSbDuration = idleSB.Duration.TimeSpan;
        }

        /// <summary>
        /// Drops every reference taken by LoadCtrlsInternal; afterwards the setters do nothing,
        /// since they check these fields for null. The current storyboard, frame number, durations
        /// and logo file name are not touched here.
        /// </summary>
        protected override void ResetCtrlsInternal()
        {
            this.teamName = null;
            this.teamShortName = null;
            this.teamLogo = null;

            this.teamsNamedBlocks.Clear();
            this.teamsNamedImages.Clear();
            this.teamsNamedImageBrushes.Clear();

            this.appearanceSB = null;
            this.disappearanceSB = null;
            this.idleSB = null;
        }

        /// <summary>
        /// Adds the optional elements of player slots 1 to count, the TextBlocks Player{n}_{text}
        /// and the Image Player{n}_Photo, and returns the state that the whole list gives.
        /// </summary>
        protected static PluginState CheckPlayerSlots(UserControl top, int count, string[] texts, List<AbsentElementDesc> absentElements)
        {
            // Every slot entry is non-critical. Example: count 2 and texts {"Name","Number"} add
            // six entries: Player1_Name, Player1_Number, Player1_Photo, and the same for Player2.
            // A count of 0 adds nothing. The list is not cleared first, so entries already in it
            // count toward the result.
            for (int n = 1; n <= count; n++)
            {
                foreach (string text in texts)
                {
                    string name = string.Format("Player{0}_{1}", n, text);
                    absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", name), top.FindName(name) is TextBlock, false));
                }
                string photo = string.Format("Player{0}_Photo", n);
                absentElements.Add(new AbsentElementDesc(string.Format("<Image x:Name='{0}' />", photo), top.FindName(photo) is Image, false));
            }
            // Same grading as in CheckXamlInternal: any missing critical entry gives Error,
            // otherwise any missing entry gives Ok, otherwise Good. An empty list gives Good.
            return absentElements.Exists(e => e.Critical && !e.Present) ? PluginState.Error
                : absentElements.Exists(e => !e.Present) ? PluginState.Ok : PluginState.Good;
        }
        #endregion Absracts Implementations
    }
}
