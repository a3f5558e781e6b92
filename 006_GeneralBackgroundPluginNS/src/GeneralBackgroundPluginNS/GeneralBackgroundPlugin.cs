/*
 * Renders a full-screen sports background title as raw frames for a host. Each of N STA animation
 * threads owns its own copy of a XAML window and asks Next, under a lock on the shared fifo, for
 * the storyboard type, frame number and global shot. It draws that window into a
 * RenderTargetBitmap and copies the pixels into a fifo buffer tagged with the shot. A separate
 * update thread polls a net.tcp database service every 5 seconds for goal totals, which the
 * animation threads read on every frame. The call order is SetFifoPool (optional, before
 * Initialize), Initialize, Start, Stop or Abort, then Deinitialize; a preview window can be filled
 * with the same team data outside that cycle.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Data;
using System.Collections.Generic;
using System.Xaml;
using System.Windows.Threading;
using FensaZo;

using TitlePluginsInterfaces;

using SLGetFENVEREXInfoNS;
using TablesManagerNS;

namespace GeneralBackgroundPluginNS
{
    /// <summary>
    /// Implements several host plug-in interfaces; the host learns its capabilities through the
    /// properties below and drives it through Initialize, Start, Stop, Abort and Deinitialize.
    /// </summary>
    [IsTitlePlugin]
    public class GeneralBackgroundPlugin : ITitlePlugin, ICloneable, ITitlePlugin2, ITitlePlugin4, ITitlePluginWithPreview, IFifoPoolUser
    {

        #region Variables

        /// <summary>
        /// Column and table names expected in the team table returned by the database service;
        /// CheckTeamTableFormat requires all of them except BigLogoColumnName, which is applied
        /// only when present.
        /// </summary>
        private static string IdColumnName = "ID";
        private static string NameColumnName = "Name";
        private static string ShortNameColumnName = "ShortName";
        private static string LogoColumnName = "Logo";
        private static string BigLogoColumnName = "BigLogo";
        private static string CityColumnName = "City";
        private static string TeamsTableName = "Teams";

        #region Region animation thread's variables

        /// <summary>
        /// Frame size defaults; InitializeTitleWnd replaces m_width and m_height with the loaded
        /// control's size before any buffer is filled.
        /// </summary>
        uint m_width = 720;
        uint m_height = 576;
        /// <summary>
        /// Four bytes per pixel, matching the Pbgra32 format of the render bitmaps and the fifo
        /// buffer layout.
        /// </summary>
        uint m_bpps = 4;
        /// <summary>
        /// Buffer count passed to the own fifo's Initialize; it is not used when a fifo pool
        /// supplies the fifo.
        /// </summary>
        int _fifoSize = 10;
        // Variable for team/league tables.
        TablesManager m_tableManager = new TablesManager();

        #endregion Region animation thread's variables,

        // Other variables

        int m_animationThreadHangTimeout = 5000; // 5s timeout in debug

        /// <summary>
        /// Set by Abort; Next checks it before producing a frame and also waits on it while no free
        /// buffer exists, so setting it ends every animation loop.
        /// </summary>
        ManualResetEvent m_animationStopEvent = new ManualResetEvent(false);

        // Queue for play different storyboard
        Queue<GeneralBackgroundWindow.TitleWindowStoryboardTypes> m_storyboardQueue
            = new Queue<GeneralBackgroundWindow.TitleWindowStoryboardTypes>();
        /// <summary>
        /// Storyboard state machine shared by all animation threads; only Next changes it and Start
        /// resets it, and both reads and writes in Next happen under the fifo lock.
        /// </summary>
        GeneralBackgroundWindow.TitleWindowStoryboardTypes m_currSbType = GeneralBackgroundWindow.TitleWindowStoryboardTypes.AppearanceSb;
        /// <summary>
        /// Time covered by one frame, so 20 ms means 50 frames per second of storyboard time.
        /// </summary>
        double m_frameDuration = 20; //ms

        /// <summary>
        /// Goal totals and the shot at which each changed; written by the update thread and copied
        /// into every window on each frame.
        /// </summary>
        GeneralBackgroundWindow.TitleWindowChangingParam m_titleWindowParams = new GeneralBackgroundWindow.TitleWindowChangingParam();

        /// <summary>
        /// Released by Start once team data has been loaded, so no animation thread renders its
        /// first frame before the windows carry team data.
        /// </summary>
        ManualResetEvent m_firstTimeDataUpdated = new ManualResetEvent(false);

        string m_projectPath = string.Empty;

        /// <summary>
        /// One window per animation thread, indexed by thread number; window 0 also supplies the
        /// storyboard durations used by Next and Stop.
        /// </summary>
        GeneralBackgroundWindow[] m_titleWnds = new GeneralBackgroundWindow[2]; // Windows with xaml
        /// <summary>
        /// Number of animation threads and window slots; Initialize sets it to processorsNum.
        /// </summary>
        int m_titleWndsCount = 2;
        ManualResetEvent m_updateThreadStopEvent = new ManualResetEvent(false);
        DataSet m_dataBaseSet = new DataSet();
        string m_dataBaseAddress = "net.tcp://localhost:4765/SLSportDataBase/";

        /// <summary>
        /// Increases by one on every Next call that is not stopped, so every produced buffer
        /// carries a distinct, ordered shot number across all threads.
        /// </summary>
        int m_globalShot; // Frame counter for entire animation
        /// <summary>
        /// Frame index within the current storyboard; reset to 0 at each storyboard switch.
        /// </summary>
        int m_currSbFrame; // for current storyboard frame step count.
        /// <summary>
        /// Duration of the current storyboard in ms, padded by Next to a multiple of two frames.
        /// </summary>
        double m_currSbDuration; //ms; for current storyboard total duration.

        /// <summary>
        /// Counts animation threads that finished starting, successfully or not; Start waits until
        /// it reaches m_titleWndsCount.
        /// </summary>
        int m_animThreadStartedCount; // Thread started count.

        ChannelFactory<IDataBaseManager> m_channelFactory = null;
        IDataBaseManager m_dataBaseMgr = null;

        /// <summary>
        /// Either owned by this plug-in (created in Initialize) or borrowed from _fifoPool
        /// (obtained in InitializeTitleWnd); Next also locks on it.
        /// </summary>
        Fifo m_regionFifo;

        RenderTargetBitmap[] m_renderTargerBMPs;
        UserControl[] m_titleWndCtrls;

        Thread[] m_regionAnimationThreads; // Animation threads
        Dispatcher[] m_regionAnimationThreadDispatcher; // Dispatchers of animation threads

        Thread m_updateThread = null; // update gui thread

        ISLVHLSportTime m_sportTime = null; // get time info

        /// <summary>
        /// Makes the short-idle pause in Next happen only once per appearance; cleared each time an
        /// appearance storyboard begins.
        /// </summary>
        private bool _bPausedOnce;

        /// <summary>
        /// Separate window used only by ShowPreview and HidePreview; it is not driven by the
        /// animation threads.
        /// </summary>
        GeneralBackgroundWindow _previewWnd = null;
        UserControl _previewParentWnd = null;

        protected FifoPool _fifoPool = null;

        /// <summary>
        /// Only round-tripped through the config dialog and Clone.
        /// </summary>
        private bool m_bUseDefaultFile = true;
        private string m_xamlFile = string.Empty;

        /// <summary>
        /// Read from and written to the plugin XML element under s_xmlFieldShowPreview; defaults to
        /// true when the attribute is missing or unparsable.
        /// </summary>
        private bool _bShowPreview = true;
        private static string s_xmlFieldShowPreview = "ShowPreview";

        #endregion Variables

        #region Properties

        /// <summary>
        /// ProjectPath property.
        /// </summary>
        public string ProjectPath
        {
            get 
            {

                return m_projectPath;
            }
            set 
            {

                m_projectPath = value;
            }
        }

        /// <summary>
        /// DataBaseAddress property.
        /// </summary>
        public string DataBaseAddress
        {
            // Read-only here; Load and ShowConfigDialog are the only places that change it.
            get { return m_dataBaseAddress; }
        }
        public string XamlFile
        {
            get { return m_xamlFile; }
            set { m_xamlFile = value; }
        }

        #endregion Properties

        #region Helpers

        /// <summary>
        /// Resolves a path stored relative to the project folder. For example "xaml\bg.xaml" with
        /// project path "C:\proj" gives "C:\proj\xaml\bg.xaml", and a rooted path comes back
        /// unchanged. If either the file path or the project path is empty, the result is an empty
        /// string, even for a rooted path.
        /// </summary>
        public string GetFullPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(m_projectPath))
            {

                return string.Empty;
            }
            if (Path.IsPathRooted(filePath))
            {

                return filePath;
            }
            else
            {

                return Path.Combine(m_projectPath, filePath);
            }
        }


        /// <summary>
        /// Inverse of GetFullPath, used to store the chosen XAML file relative to the project. The
        /// trailing separator makes Uri treat fromPath as a folder, so "C:\proj" to
        /// "C:\proj\xaml\bg.xaml" yields "xaml\bg.xaml". When no relative form exists, as with
        /// another drive, the absolute toPath is returned.
        /// </summary>
        protected static string MakeRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath))
            {

                // With no base folder there is nothing to be relative to, so the path is kept as
                // given.
                return toPath;
            }

            if (string.IsNullOrEmpty(toPath))
            {

                throw new ArgumentNullException("toPath");
            }

            Uri fromUri = new Uri(fromPath + Path.DirectorySeparatorChar);
            Uri toUri = new Uri(toPath);

            Uri relativeUri = fromUri.MakeRelativeUri(toUri);
            if (relativeUri.IsAbsoluteUri)
            {

                return toPath;
            }
            // Uri escapes characters such as spaces and uses forward slashes; both are turned back
            // into file-system form here.
            return Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Opens a fresh WCF channel to the score database at m_dataBaseAddress, freeing any
        /// earlier one first. The update loop calls it again after timeouts or faults.
        /// </summary>
        private void CreateDatabaseMgr()
        {
            // Close previously open channel
            FreeDatabaseMgr();

            // Create new connection
            System.Uri addr = new Uri(m_dataBaseAddress);
            NetTcpBinding netTcpBinding = new NetTcpBinding();

            // Set max data size for connection
            netTcpBinding.ReaderQuotas.MaxStringContentLength = 1000000; //1Mb
            // Message and buffer limits are raised to 1,000,000 bytes so large XML table results
            // from executeSelectCommand fit in one reply.
            netTcpBinding.MaxReceivedMessageSize = 1000000; //1Mb
            netTcpBinding.MaxBufferSize = 1000000; //1Mb

            m_channelFactory = new ChannelFactory<IDataBaseManager>(netTcpBinding, new EndpointAddress(addr));
            m_channelFactory.Open();

            m_dataBaseMgr = m_channelFactory.CreateChannel();
        }

        /// <summary>
        /// Closes the channel factory only in states where Close can succeed, since closing a
        /// faulted factory throws. Errors are ignored, and the finally block always drops both
        /// references so CreateDatabaseMgr starts clean.
        /// </summary>
        private void FreeDatabaseMgr()
        {

            try
            {

                if (null != m_channelFactory &&
                    m_channelFactory.State != CommunicationState.Faulted &&
                    m_channelFactory.State != CommunicationState.Closed &&
                    m_channelFactory.State != CommunicationState.Closing)
                {

                    m_channelFactory.Close();
                }
            }
            catch
            {
            }

            finally
            {

                m_dataBaseMgr = null;
                m_channelFactory = null;

            }

        }

        /// <summary>
        /// Entry point of the update thread. ThreadAbortException is caught here because
        /// StopDataUpdating may abort the thread when it does not stop within one second.
        /// </summary>
        private static void UpdateThreadStart(object obj)
        {
            try
            {
                GeneralBackgroundPlugin plugin = obj as GeneralBackgroundPlugin;
                if (null != plugin)
                {

                    plugin.UpdateThread();
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Polls scores, then waits up to 5 seconds on the stop event; a set event ends the loop.
        /// After a timeout or a faulted channel it reconnects and polls again at once, without the
        /// 5-second wait. Any other exception leaves the loop and reaches UpdateThreadStart.
        /// </summary>
        private void UpdateThread()
        {

            while (true)
            {
                try
                {
                    UpdateScores();

                    // When stop event is set our thread must cancel all operations and return immediatelly.
                    if (m_updateThreadStopEvent.WaitOne(5000))
                    {

                        break;
                    }


                }
                catch (System.TimeoutException)
                {
                    // Try to recreate database connection.
                    CreateDatabaseMgr();
                }
                catch (CommunicationObjectFaultedException)
                {
                    // Try to recreate database connection.
                    CreateDatabaseMgr();
                }

                // Update frequency is 5 seconds
            }
        }

        /// <summary>
        /// Sums the underscore-separated numbers in a goals string and skips parts that do not
        /// parse. For example "1_2_x_3" gives "6"; null or empty gives "0".
        /// </summary>
        private string GetTotalScore(string scoreStr)
        {
            if (string.IsNullOrEmpty(scoreStr))
            {

                return "0";
            }
            string[] strScores = scoreStr.Split('_');
            Int32 nScores = 0;
            Int32 nScore = 0;
            foreach (string strScore in strScores)
            {
                nScore = 0;
                if (Int32.TryParse(strScore, out nScore))
                {

                    nScores += nScore;
                }
            }
            return nScores.ToString();
        }

        /// <summary>
        /// Queries goals per team and stores new totals in m_titleWindowParams. When a total
        /// changes, it also records the current global shot as the frame of the change.
        /// </summary>
        private void UpdateScores()
        {

            try
            {
                string strTable = m_dataBaseMgr.executeSelectCommand("SELECT e.Player2 as Goals, p.TeamID as TeamId FROM GameEvent e JOIN Players p WHERE e.Type = 1 AND e.Player1 = p.TeamID GROUP BY p.TeamID");
                // An empty reply or a reply with no tables resets both totals to "0".
                if (string.IsNullOrEmpty(strTable))
                {
                    m_titleWindowParams.Team1Goals = "0";
                    m_titleWindowParams.Team2Goals = "0";

                    return;
                }
                DataSet ds = new DataSet();
                ds.ReadXml(new StringReader(strTable));
                if (0 == ds.Tables.Count)
                {
                    m_titleWindowParams.Team1Goals = "0";
                    m_titleWindowParams.Team2Goals = "0";

                    return;
                }
                // Rows are matched to team 1 or team 2 by the TeamId values "0" and "1"; rows with
                // any other id are ignored.
                foreach(DataRow row in ds.Tables[0].Rows)
                {
                    if( row["TeamId"].ToString() == @"0" )
                    {

                        string newVal = GetTotalScore(row["Goals"].ToString());
                        if (newVal != m_titleWindowParams.Team1Goals)
                        {
                            m_titleWindowParams.Team1Goals = newVal;
                            m_titleWindowParams.Team1GoalChangedShot = m_globalShot;
                        }
                    }
                    else if (row["TeamId"].ToString() == @"1")
                    {
                        string newVal = GetTotalScore(row["Goals"].ToString());
                        if (newVal != m_titleWindowParams.Team2Goals)
                        {
                            m_titleWindowParams.Team2Goals = newVal;
                            m_titleWindowParams.Team2GoalChangedShot = m_globalShot;
                        }
                    }
                }
            }
            catch (CommunicationObjectFaultedException)
            {
                // The update loop recreates the connection.
                throw;
            }
            catch (CommunicationException)
            {
                //lost connection.
            }
        }

        /// <summary>
        /// Accepts only a table with exactly two rows, the first for team 1 and the second for team
        /// 2, that contains every required column.
        /// </summary>
        bool CheckTeamTableFormat(DataTable teamTable)
        {
            if (teamTable.Rows.Count != 2)
            {
                return false;
            }
            if (!(teamTable.Columns.Contains(IdColumnName) &&
                teamTable.Columns.Contains(NameColumnName) &&
                teamTable.Columns.Contains(ShortNameColumnName) &&
                teamTable.Columns.Contains(LogoColumnName) &&
                teamTable.Columns.Contains(CityColumnName)
                ))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the two teams from the database and pushes names, short names, cities, logos,
        /// per-team texts, and matching game texts and images into every existing title window and
        /// the preview window. Any malformed reply throws InvalidDataException, which makes
        /// StartDataUpdating and therefore Start or ShowPreview fail.
        /// </summary>
        private void LoadDataBase()
        {
            m_dataBaseSet.Clear();
            string strTable = m_dataBaseMgr.executeSelectCommand(string.Format("SELECT * FROM {0}", TeamsTableName));
            if (string.IsNullOrEmpty(strTable))
            {
                throw new InvalidDataException(
                    "GeneralBackgroundPlugin::LoadDataBase Wrong database file. Please reconfigure and restart hockey database service.");
            }
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(strTable));
            if (0 == ds.Tables.Count)
            {
                throw new InvalidDataException(@"GeneralBackgroundPlugin::LoadDataBase Wrong database file. Please reconfigure and restart hockey database service.");
            }
            if (!CheckTeamTableFormat(ds.Tables[0]))
            {
                throw new InvalidDataException(@"GeneralBackgroundPlugin::LoadDataBase Wrong database file. Please reconfigure and restart hockey database service.");
            }
            // Renamed so the merged copy in m_dataBaseSet is reachable under TeamsTableName
            // whatever name the XML carried.
            ds.Tables[0].TableName = TeamsTableName;
            m_dataBaseSet.Merge(ds);
            DataTable teamTable = ds.Tables[0];

            // Filled by the table manager with per-team texts that SetTeamParam applies; the other
            // out values are not used here.
            Dictionary<string, string> teamTexts1 = new Dictionary<string, string>();
            Dictionary<string, string> teamTexts2 = new Dictionary<string, string>();
            {
                string TeamID;
                string teamName;
                string teamFullName;
                string teamLogo;
                m_tableManager.GetTeamInfoByName((string)teamTable.Rows[0][NameColumnName], out TeamID, out teamName, out teamFullName, out teamLogo, teamTexts1);
                m_tableManager.GetTeamInfoByName((string)teamTable.Rows[1][NameColumnName], out TeamID, out teamName, out teamFullName, out teamLogo, teamTexts2);
            }
            foreach (GeneralBackgroundWindow w in m_titleWnds)
            {
                if ((null != w))
                {
                    //__team__1___
                    w.SetTeamParam("1", teamTexts1);
                    w.Team1Name = (string)teamTable.Rows[0].ItemArray[teamTable.Columns[NameColumnName].Ordinal];
                    w.Team1ShortName = (string)teamTable.Rows[0].ItemArray[teamTable.Columns[ShortNameColumnName].Ordinal];
                    w.Team1Region = (string)teamTable.Rows[0].ItemArray[teamTable.Columns[CityColumnName].Ordinal];
                    // Logo paths in the table may be relative to the project and are resolved with
                    // GetFullPath.
                    w.setTeam1Logo(GetFullPath((string)teamTable.Rows[0].ItemArray[teamTable.Columns[LogoColumnName].Ordinal]));
                    if (teamTable.Columns.Contains(BigLogoColumnName))
                    {
                        w.setTeam1BigLogo(GetFullPath((string)teamTable.Rows[0].ItemArray[teamTable.Columns[BigLogoColumnName].Ordinal]));
                    }
                    //__team__2___
                    w.SetTeamParam("2", teamTexts2);
                    w.Team2Name = (string)teamTable.Rows[1].ItemArray[teamTable.Columns[NameColumnName].Ordinal];
                    w.Team2ShortName = (string)teamTable.Rows[1].ItemArray[teamTable.Columns[ShortNameColumnName].Ordinal];
                    w.Team2Region = (string)teamTable.Rows[1].ItemArray[teamTable.Columns[CityColumnName].Ordinal];
                    w.setTeam2Logo(GetFullPath((string)teamTable.Rows[1].ItemArray[teamTable.Columns[LogoColumnName].Ordinal]));
                    if (teamTable.Columns.Contains(BigLogoColumnName))
                    {
                        w.setTeam2BigLogo(GetFullPath((string)teamTable.Rows[1].ItemArray[teamTable.Columns[BigLogoColumnName].Ordinal]));
                    }
                    // Any text block or image whose id is also a key in the table manager's game
                    // info gets that value; other ids are left as loaded from the XAML.
                    foreach (string TextID in w.TextBlocks.Keys)
                    {
                        //title
                        if (m_tableManager.GameInfoDict.ContainsKey(TextID))
                        {
                            w.SetTextBlockText(TextID, m_tableManager.GameInfoDict[TextID]);
                        }
                    }

                    foreach (string ID in w.Images.Keys)
                    {
                        //images
                        if (m_tableManager.GameInfoDict.ContainsKey(ID))
                        {
                            // A failure to set one image is ignored so the remaining images and
                            // texts are still applied.
                            try
                            {
                                w.SetImage(ID, GetFullPath(m_tableManager.GameInfoDict[ID]));
                            }
                            catch
                            {
                                // EMPTY
                            }
                        }
                    }
                }
            }

            if (null != _previewWnd)
            {
                //__team__1___
                _previewWnd.SetTeamParam("1", teamTexts1);
                _previewWnd.Team1Name = (string)teamTable.Rows[0].ItemArray[teamTable.Columns[NameColumnName].Ordinal];
                _previewWnd.Team1ShortName = (string)teamTable.Rows[0].ItemArray[teamTable.Columns[ShortNameColumnName].Ordinal];
                _previewWnd.Team1Region = (string)teamTable.Rows[0].ItemArray[teamTable.Columns[CityColumnName].Ordinal];
                _previewWnd.setTeam1Logo(GetFullPath((string)teamTable.Rows[0].ItemArray[teamTable.Columns[LogoColumnName].Ordinal]));
                if (teamTable.Columns.Contains(BigLogoColumnName))
                {
                    _previewWnd.setTeam1BigLogo(GetFullPath((string)teamTable.Rows[0].ItemArray[teamTable.Columns[BigLogoColumnName].Ordinal]));
                }
                //__team__2___
                _previewWnd.SetTeamParam("2", teamTexts2);
                _previewWnd.Team2Name = (string)teamTable.Rows[1].ItemArray[teamTable.Columns[NameColumnName].Ordinal];
                _previewWnd.Team2ShortName = (string)teamTable.Rows[1].ItemArray[teamTable.Columns[ShortNameColumnName].Ordinal];
                _previewWnd.Team2Region = (string)teamTable.Rows[1].ItemArray[teamTable.Columns[CityColumnName].Ordinal];
                _previewWnd.setTeam2Logo(GetFullPath((string)teamTable.Rows[1].ItemArray[teamTable.Columns[LogoColumnName].Ordinal]));
                if (teamTable.Columns.Contains(BigLogoColumnName))
                {
                    _previewWnd.setTeam2BigLogo(GetFullPath((string)teamTable.Rows[1].ItemArray[teamTable.Columns[BigLogoColumnName].Ordinal]));
                }

                foreach (string TextID in _previewWnd.TextBlocks.Keys)
                {
                    //title
                    if (m_tableManager.GameInfoDict.ContainsKey(TextID))
                    {
                        _previewWnd.SetTextBlockText(TextID, m_tableManager.GameInfoDict[TextID]);
                    }
                }

                foreach (string ID in _previewWnd.Images.Keys)
                {
                    //images
                    if (m_tableManager.GameInfoDict.ContainsKey(ID))
                    {
                        try
                        {
                            _previewWnd.SetImage(ID, GetFullPath(m_tableManager.GameInfoDict[ID]));
                        }
                        catch
                        {
                            // EMPTY
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders one frame on animation thread threadNum, then queues itself again on that
        /// thread's dispatcher at Background priority, so each frame is a separate dispatcher work
        /// item. The chain ends when Next reports Stopped or the stop event is set. Because buffers
        /// are tagged with the shot from Next, frames from different threads can be put back in
        /// order by the fifo.
        /// </summary>
        private unsafe void AnimationThread(int threadNum)
        {
            // The copy rectangle covers the whole bitmap, so every row of each buffer is written.
            Int32Rect InvalidateRect = new Int32Rect(0, 0, (int)m_width, (int)m_height);
            // Computed from the current size; for the default 720x576 at 4 bytes it is 1,658,880
            // bytes, with a stride of 2,880 bytes per row.
            uint bufferSize = m_width * m_height * m_bpps;

            GeneralBackgroundWindow.TitleWindowStoryboardTypes type;
            int frameNum;
            int globalShot;
            byte[] nextBuffer;

            Next(out type, out frameNum, out globalShot, out nextBuffer);

            // A null buffer means Next produced no frame, either because the animation is stopped
            // or because it was aborted while waiting for a free buffer.
            if (null != nextBuffer)
            {
                m_renderTargerBMPs[threadNum].Clear();

                if (null != m_sportTime)
                {
                    uint nPeriod;
                    double dblTime;
                    int nRunning;

                    m_sportTime.GetPlayTime(out nPeriod, out dblTime, out nRunning);

                    // get Period for both title windows
                    m_titleWnds[threadNum].PeriodNum = nPeriod.ToString();
                    {
                        // For each period name the text for the current period is copied in. For
                        // example, period 2 and name "Name" read key "Period_2_Name" and write
                        // text block "Period_Name".
                        foreach (string PeriodName in m_titleWnds[threadNum].PeriodNames)
                        {
                            string key = string.Format("Period_{0}_{1}", nPeriod, PeriodName);
                            string PeriodID = string.Format("Period_{0}", PeriodName);
                            if (m_tableManager.GameInfoDict.ContainsKey(key))
                            {
                                m_titleWnds[threadNum].SetTextBlockText(PeriodID, m_tableManager.GameInfoDict[key]);
                            }
                        }
                    }

                    // Fractional seconds are truncated; for example, 754.6 seconds shows as
                    // "12:34".
                    TimeSpan time = new TimeSpan(0, 0, (int)dblTime);
                    m_titleWnds[threadNum].Timer = time.Minutes.ToString("0") + ":" + time.Seconds.ToString("00");
                    m_titleWnds[threadNum].Time = System.DateTime.Now.ToString("HH:mm");
                }

                // Goals
                m_titleWnds[threadNum].Team1Goals = m_titleWindowParams.Team1Goals;
                m_titleWnds[threadNum].Team2Goals = m_titleWindowParams.Team2Goals;

                // Moves the window's storyboards to the given frame before rendering, so the
                // bitmap shows exactly that frame.
                m_titleWnds[threadNum].SetAnimationFrame(type, frameNum);

                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);
                // The managed buffer is pinned so CopyPixels can write straight into it through a
                // raw pointer.
                fixed (byte* buff = nextBuffer)
                {

                    m_renderTargerBMPs[threadNum].CopyPixels(InvalidateRect, new IntPtr(buff), (int)bufferSize, (int)(m_width * m_bpps));
                }
                // Hands the filled buffer back to the fifo with its global shot.
                m_regionFifo.AddReadyBuffer(nextBuffer, globalShot);
            }

            if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.Stopped != type)
            {

                if (!m_animationStopEvent.WaitOne(0))
                {
                    Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                    dispatcher.BeginInvoke(DispatcherPriority.Background, 
                        new SendOrPostCallback(delegate(object arg)
                        {
                            AnimationThread(threadNum);

                        }), 
                        null);
                }
            }
        }

        /// <summary>
        /// Thread entry for each animation thread: it builds that thread's window, records the
        /// dispatcher for Abort, counts itself as started, waits up to 8 seconds for Start to load
        /// data, queues the first frame, then pumps the dispatcher until Abort shuts it down.
        /// </summary>
        private static void AnimationThreadStart(object obj)
        {
            AnimationThreadInfo info = obj as AnimationThreadInfo;
            int threadNum = info.ThreadNum;
            GeneralBackgroundPlugin plugin = info.TitlePluginRegion;

            try
            {
                if (null != plugin)
                {
                    plugin.InitializeTitleWnd(threadNum);

                    // Stored before the started count is raised, so when Start sees all threads
                    // counted, Abort can already reach every dispatcher.
                    plugin.m_regionAnimationThreadDispatcher[threadNum] = Dispatcher.CurrentDispatcher;
                    Interlocked.Increment(ref plugin.m_animThreadStartedCount);

                    // Wait while watchdog thread tries to update for the first time
                    if(!plugin.m_firstTimeDataUpdated.WaitOne(8000))
                    {

                        throw new TimeoutException(@"GeneralBackgroundPlugin::AnimationThreadStart Unable to load data.");
                    }

                    Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                    dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new SendOrPostCallback(delegate(object arg)
                        {
                            plugin.AnimationThread(threadNum);

                        }),
                        null);

                    // Blocks here, running queued frames, until BeginInvokeShutdown is called by
                    // Abort; only then is the window released.
                    Dispatcher.Run();

                    plugin.DeinitializeTitleWnd(threadNum);
                }
            }
            catch (Exception e)
            {
                // A failing thread still counts as started so that Start's wait loop does not wait
                // forever; the error is then reported through OnTitleAnimationError.
                Interlocked.Increment(ref plugin.m_animThreadStartedCount);
                plugin.DeinitializeTitleWnd(threadNum);

                if (null != plugin.OnTitleAnimationError)
                {
                    plugin.OnTitleAnimationError(plugin, e);
                }
            }
        }

        /// <summary>
        /// Creates the window for one slot and loads the XAML resolved from the project path; an
        /// empty resolved path is reported as an unselected file.
        /// </summary>
        private void InitializeTitleWndInternal(int titleWndNum)
        {
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException(string.Format("GeneralBackgroundPlugin::InitializeTitleWndInternal titleWndNum out of range ({0})", titleWndNum));
            }
            m_titleWnds[titleWndNum] = new GeneralBackgroundWindow(this);
            if (null == m_titleWnds[titleWndNum])
            {

                throw new OutOfMemoryException();
            }

            string fullPathToXamlFile = GetFullPath(m_xamlFile);
            if (string.IsNullOrEmpty(fullPathToXamlFile))
            {
                throw new NullReferenceException(@"GeneralBackgroundPlugin::InitializeTitleWndInternal Xaml file isn't selected");
            }
            m_titleWnds[titleWndNum].LoadXaml(fullPathToXamlFile);
        }

        /// <summary>
        /// Prepares one animation thread's window: loads it, takes its user control, adopts its
        /// size, sets up the fifo if no thread has done so yet, lays out the control and allocates
        /// the render bitmap.
        /// </summary>
        private void InitializeTitleWnd(int wndNum)
        {
            if (wndNum < 0 || wndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException(string.Format("GeneralBackgroundPlugin::InitializeTitleWnd titleWndNum out of range ({0})", wndNum));
            }
            InitializeTitleWndInternal(wndNum);
            if (null == m_titleWnds[wndNum])
            {
                throw new NullReferenceException();
            }

            m_titleWnds[wndNum].GetUserControl(out m_titleWndCtrls[wndNum]);

            if (null == m_titleWndCtrls[wndNum])
            {

                throw new NullReferenceException("GeneralBackgroundPlugin::InitializeTitleWndInternal Unable to initialize title window in general background plug-in");
            }

            // Each window overwrites the shared frame size, so all windows are expected to have
            // the same size as the buffers.
            m_width = (uint)m_titleWndCtrls[wndNum].Width;
            m_height = (uint)m_titleWndCtrls[wndNum].Height;
            if (null != _fifoPool)
            {

                // Fifo setup runs only while m_regionFifo is null (pool) or not yet Initialized
                // (own fifo), so the first thread to get here sizes it. Start polls for the pooled
                // fifo to appear.
                if(null == m_regionFifo)
                {

                    _fifoPool.GetFifo(m_width, m_height, out m_regionFifo);
                }
            }
            else
            {

                if (!m_regionFifo.Initialized)
                {

                    m_regionFifo.Initialize(_fifoSize, m_width, m_height, m_bpps);
                }
            }

            // Arrange and UpdateLayout give the control a laid-out size of the whole frame, since
            // it has no parent window to do that.
            m_titleWndCtrls[wndNum].Arrange(new Rect(0, 0, m_width, m_height));
            m_titleWndCtrls[wndNum].UpdateLayout();

            // 96 dpi makes one device-independent unit equal one pixel, so the bitmap matches the
            // buffer size.
            m_renderTargerBMPs[wndNum] = new RenderTargetBitmap((int)m_width, (int)m_height, 96, 96, PixelFormats.Pbgra32);
        }

        /// <summary>
        /// Drops the slot's window, control and bitmap; called when the dispatcher stops or thread
        /// setup fails.
        /// </summary>
        private void DeinitializeTitleWnd(int wndNum)
        {
            if (wndNum < 0 || wndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException(string.Format("GeneralBackgroundPlugin::DeinitializeTitleWnd titleWndNum out of range ({0})", wndNum));
            }
            m_titleWndCtrls[wndNum] = null;
            m_titleWnds[wndNum] = null;
            if (null != m_renderTargerBMPs[wndNum])
            {

                m_renderTargerBMPs[wndNum].Clear();
                m_renderTargerBMPs[wndNum] = null;
            }
        }

        /// <summary>
        /// Advances the shared storyboard state by one shot and hands out a free buffer for it. It
        /// runs under the fifo lock, so concurrent animation threads receive consecutive shots.
        /// While it waits for a free buffer, other threads block on the lock. The outputs are
        /// always assigned, and buffer stays null when stopped or aborted.
        /// </summary>
        private void Next(out GeneralBackgroundWindow.TitleWindowStoryboardTypes sbType, out int frameNum, out int globalShot, out byte[] buffer)
        {
            lock (m_regionFifo)
            {

                buffer = null;

                if (!m_animationStopEvent.WaitOne(0))
                {

                    // Runs at the start of every storyboard. Durations are rounded up to whole
                    // pairs of 20 ms frames: 30 ms becomes 40, 1010 ms becomes 1040 (overhead 10,
                    // plus 30), and 1000 ms stays.
                    if (0 == m_currSbFrame)
                    {
                        // The periods of idle and disappearance must be a multiple of 2 frames
                        if (m_currSbDuration < 2 * m_frameDuration)
                        {
                            // Set - not less than 2 frames
                            m_currSbDuration = 2 * m_frameDuration;
                        }
                        else
                        {
                            // A multiple of 
                            int OverHead = (int)m_currSbDuration % (2 * (int)m_frameDuration);
                            if (OverHead != 0)
                            {
                                m_currSbDuration += 2 * m_frameDuration - OverHead;
                            }
                        }

                        if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.AppearanceSb == m_currSbType)
                        {

                            if (null != OnTitleAnimationRunning)
                            {
                                OnTitleAnimationRunning(this);
                            }
                            _bPausedOnce = false;
                        }
                        else if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.DisappearanceSb == m_currSbType)
                        {

                            if (null != OnTitleAnimationStopping)
                            {
                                OnTitleAnimationStopping(this);
                            }
                        }
                        else if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.IdleSb == m_currSbType)
                        {

                            if (null != OnTitleAnimationRun)
                            {
                                OnTitleAnimationRun(this);
                            }

                            // For an idle of at most two frames the title pauses once here.
                            // Setting the frame count to the end (40 / 20 = 2) and queuing the
                            // disappearance makes the end test below switch storyboards straight
                            // away.
                            if (m_currSbDuration <= (2 * m_frameDuration) && false == _bPausedOnce)
                            {
                                _bPausedOnce = true;
                                RaiseOnTitleAnimationPause(this, true, m_globalShot);

                                m_currSbFrame = (int)m_currSbDuration / (int)m_frameDuration;
                                m_storyboardQueue.Enqueue(GeneralBackgroundWindow.TitleWindowStoryboardTypes.DisappearanceSb);
                            }
                        }
                    }

                    if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.Stopped != m_currSbType)
                    {

                        // A storyboard ends when its frames cover its duration, for example 1040 /
                        // 20 = 52 frames. An idle storyboard also ends early as soon as something
                        // is queued, which is how Stop interrupts it.
                        if (m_currSbFrame * m_frameDuration >= m_currSbDuration || 
                            (GeneralBackgroundWindow.TitleWindowStoryboardTypes.IdleSb == m_currSbType && m_storyboardQueue.Count > 0))
                        {
                            //this if run once per storyboard
                            if (m_currSbType == GeneralBackgroundWindow.TitleWindowStoryboardTypes.AppearanceSb)
                                m_regionFifo.ReadyToGoEvent.Set();

                            // When nothing is queued, appearance and idle both continue into
                            // another idle, so idle repeats until Stop queues a disappearance; the
                            // end of a disappearance always leads to Stopped.
                            if (m_storyboardQueue.Count == 0 && GeneralBackgroundWindow.TitleWindowStoryboardTypes.DisappearanceSb != m_currSbType)
                            {

                                m_currSbType = GeneralBackgroundWindow.TitleWindowStoryboardTypes.IdleSb;
                            }
                            else if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.DisappearanceSb == m_currSbType)
                            {
                                //this is the last frame for DisappearanceSb
                                m_currSbType = GeneralBackgroundWindow.TitleWindowStoryboardTypes.Stopped;

                                // That is an accurate value to Unclaim event last shot
                                RaiseOnTitleAnimationStopAtFrame(this, (m_globalShot % 2 == 0) ? m_globalShot - 2 : m_globalShot - 3);
                            }
                            else if (m_storyboardQueue.Count > 0)
                            {

                                m_currSbType = m_storyboardQueue.Dequeue();
                            }

                            switch (m_currSbType)
                            {
                                case GeneralBackgroundWindow.TitleWindowStoryboardTypes.AppearanceSb:
                                    // All durations come from window 0, which every animation
                                    // thread shares.
                                    m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                    break;

                                case GeneralBackgroundWindow.TitleWindowStoryboardTypes.DisappearanceSb:
                                    m_currSbDuration = m_titleWnds[0].DisappearanceSbDuration.TotalMilliseconds;
                                    break;

                                case GeneralBackgroundWindow.TitleWindowStoryboardTypes.IdleSb:
                                    m_currSbDuration = m_titleWnds[0].IdleSbDuration.TotalMilliseconds;
                                    break;

                                case GeneralBackgroundWindow.TitleWindowStoryboardTypes.Stopped:
                                    m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                    break;
                            }

                            m_currSbFrame = 0;
                        }
                        else
                        {

                            m_currSbFrame++;
                        }

                        m_globalShot++;

                        if (GeneralBackgroundWindow.TitleWindowStoryboardTypes.Stopped != m_currSbType)
                        {

                            // Keeps asking for a free buffer, sleeping on the fifo's free event
                            // between tries. If the stop event wakes the wait instead, it gives up
                            // with buffer still null.
                            do
                            {
                                m_regionFifo.GetFreeBuffer(out buffer);
                                if (null == buffer)
                                {

                                    WaitHandle[] events = new WaitHandle[2] { m_regionFifo.HasFreeEvent, m_animationStopEvent };
                                    int EventNum = WaitHandle.WaitAny(events);
                                    if (EventNum != 0)
                                    {
                                        // Stop 
                                        break;
                                    }
                                }
                            } while (null == buffer);
                        }
                    }
                }

                frameNum = m_currSbFrame;
                globalShot = m_globalShot;
                sbType = m_currSbType;
            }
        }

        /// <summary>
        /// Does nothing while the update thread exists. The order is: open the table manager and
        /// load its data, open this plug-in's channel, load the teams into the windows, and read
        /// scores once before the background poller starts. Any failure propagates and the thread
        /// is not started.
        /// </summary>
        private void StartDataUpdating()
        {
            if (null == m_updateThread)
            {
                m_updateThreadStopEvent.Reset();
                try
                {
                    // Use the ITableManager
                    m_tableManager.CreateDatabaseMgr();
                    m_tableManager.LoadDataBase();

                    // Ask for goals
                    CreateDatabaseMgr();
                    // Load the team data.
                    LoadDataBase();
                    // Do it once more just in case ADO wasn't initialized
                    UpdateScores();

                    m_updateThread = new Thread(new ParameterizedThreadStart(UpdateThreadStart));
                    m_updateThread.Start(this);
                }
                catch
                {

                    throw;
                }
            }
        }

        /// <summary>
        /// Signals the poller, gives it one second to finish before aborting it, then closes both
        /// database connections; all errors are ignored so shutdown always completes.
        /// </summary>
        private void StopDataUpdating()
        {
            try
            {

                // Stop thread 
                m_updateThreadStopEvent.Set();
                if (null != m_updateThread)
                {

                    if (!m_updateThread.Join(1000))
                    {

                        // Force thread to terminate
                        m_updateThread.Abort();
                    }
                }
                m_updateThread = null;
                FreeDatabaseMgr();
                m_tableManager.FreeDatabaseMgr();
            }
            catch
            {
                // EMPTY
            }
        }

        #endregion Helpers

        #region Methods

        /// <summary>
        /// Validates a XAML file through a temporary window, reporting absent elements into the
        /// list; state stays Error unless the window's check sets it otherwise.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.Error;
            if (null == elements)
            {
                throw new ArgumentNullException();
            }
            GeneralBackgroundWindow titleWnd = new GeneralBackgroundWindow(this);
            titleWnd.CheckXaml(fileName, elements, out state);
        }

        #endregion Methods

        /// <summary>
        /// Raises OnTitleAnimationPaused only when a handler is attached; bPause true marks the
        /// pause taken in Next, false the release in Stop.
        /// </summary>
        private void RaiseOnTitleAnimationPause(Object obj, bool bPause, int atFrameNumber)
        {

            if (null != OnTitleAnimationPaused)
            {

                OnTitleAnimationPaused(obj, bPause, atFrameNumber);
            }
        }

        private void RaiseOnTitleAnimationStopAtFrame(Object obj, int atFrameNumber)
        {

            if (null != OnTitleAnimationStoppedAtFrame)
            {

                OnTitleAnimationStoppedAtFrame(obj, atFrameNumber);
            }
        }

        #region ITitlePlugin Members

        public string Description
        {
            get
            { return "This plugin shows a general background title"; }
        }

        /// <summary>
        /// Tells the host the title covers the whole frame.
        /// </summary>
        public bool FullScreenTitle
        {
            get
            { return true; }
        }

        /// <summary>
        /// True because Initialize accepts several rendering threads that share one fifo.
        /// </summary>
        public bool SupportedMultithreading
        {
            get
            { return true; }
        }

        public bool SupportedRunTimeConfig
        {
            get
            { return false; }
        }

        public string Name
        {
            get
            { return @"General background title plugin"; }
        }

        public event OnTitleAnimationErrorHandler OnTitleAnimationError;

        public event OnTitleAnimationStateHandler OnTitleAnimationStopped;

        public event OnTitleAnimationStateHandler OnTitleAnimationRun;

        public event OnTitleAnimationStateHandler OnTitleAnimationRunning;

        public event OnTitleAnimationStateHandler OnTitleAnimationStopping;

        /// <summary>
        /// Sizes every per-thread array to processorsNum and creates an own fifo unless a pool was
        /// set earlier. It refuses to run while the update thread exists.
        /// </summary>
        public void Initialize(int processorsNum, int fifoSize)
        {
            if (processorsNum <= 0)
            {

                throw new IndexOutOfRangeException(string.Format("GeneralBackgroundPlugin::Initialize processorsNum out of range ({0}", processorsNum));
            }
            if (null != m_updateThread)
            {

                throw new InvalidOperationException("GeneralBackgroundPlugin::Initialize m_updateThread != null");
            }

            m_renderTargerBMPs = new RenderTargetBitmap[processorsNum];
            m_titleWnds = new GeneralBackgroundWindow[processorsNum];
            m_titleWndCtrls = new UserControl[processorsNum];
            m_regionAnimationThreads = new Thread[processorsNum];
            m_regionAnimationThreadDispatcher = new Dispatcher[processorsNum];

            if (null == _fifoPool)
            {

                m_regionFifo = new Fifo();
            }

            _fifoSize = fifoSize;

            m_titleWndsCount = processorsNum;
        }

        /// <summary>
        /// Stops everything, returns the fifo to its pool or deinitializes the own one, and drops
        /// the per-thread arrays; Initialize must run again before another Start.
        /// </summary>
        public void Deinitialize()
        {
            Abort();

            if (null != _fifoPool)
            {

                if (null != m_regionFifo)
                {
                    _fifoPool.ReleaseFifo(m_regionFifo);
                }
            }
            else
            {

                if (null != m_regionFifo)
                {

                    m_regionFifo.Deinitialize();
                }
            }
            m_regionFifo = null;

            m_regionAnimationThreadDispatcher = null;
            m_regionAnimationThreads = null;
            m_titleWndCtrls = null;
            m_titleWnds = null;
            m_renderTargerBMPs = null;
        }

        /// <summary>
        /// May return null when a pool is used and no animation thread has obtained a fifo yet.
        /// </summary>
        public void GetFifo(out Fifo fifo)
        {
            fifo = m_regionFifo;
        }

        /// <summary>
        /// Starts one STA thread per window slot, since WPF rendering needs STA. It waits for the
        /// fifo and for all threads to report, resets the shot counter and the storyboard to
        /// appearance, loads data, and only then releases the threads. On failure the event is
        /// still set and the exception is rethrown.
        /// </summary>
        public void Start()
        {
            try
            {
                m_animThreadStartedCount = 0;

                m_firstTimeDataUpdated.Reset();
                m_animationStopEvent.Reset();
                for (Int32 i = 0; i < m_titleWndsCount; ++i)
                {
                    // Slots that still have a thread are skipped; Abort clears them.
                    if (null == m_regionAnimationThreads[i])
                    {
                        AnimationThreadInfo info = new AnimationThreadInfo();
                        info.ThreadNum = i;
                        info.TitlePluginRegion = this;
                        m_regionAnimationThreads[i] = new Thread(new ParameterizedThreadStart(AnimationThreadStart));
                        m_regionAnimationThreads[i].SetApartmentState(ApartmentState.STA);
                        m_regionAnimationThreads[i].Start(info);
                    }
                }
                if (null != _fifoPool)
                {
                    Int32 i = 0;
                    // A pooled fifo is assigned by the first animation thread in
                    // InitializeTitleWnd; this polls every 10 ms for about 5 seconds.
                    while (null == m_regionFifo)
                    {
                        if (i++ > 500)
                        {

                            throw new TimeoutException("GeneralBackground::Start Unable to initialize region fifo");
                        }
                        Thread.Sleep(10);
                    }
                }
                else
                {
                    if (!m_regionFifo.Initialized)
                    {
                        if (!m_regionFifo.InitializedEvent.WaitOne(8000))
                        {

                            throw new TimeoutException("GeneralBackground::Start Unable to initialize region fifo");
                        }
                    }
                }
                m_globalShot = 0;

                m_regionFifo.Reset(m_globalShot);

                // Counts both successful and failed thread starts, so this ends even when a thread
                // throws; window 0 must exist for the next lines.
                while (m_animThreadStartedCount < m_titleWndsCount)
                {
                    Thread.Sleep(10);
                }
                m_currSbType = GeneralBackgroundWindow.TitleWindowStoryboardTypes.AppearanceSb;
                m_currSbFrame = 0;
                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;

                StartDataUpdating();

                // Threads have updated data for the two title windows.
                m_firstTimeDataUpdated.Set();
            }
            catch
            {
                // Do not stuck animation threads.
                m_firstTimeDataUpdated.Set();
                throw;
            }
        }

        /// <summary>
        /// With a normal idle, Stop queues the disappearance, which Next picks up after appearance
        /// or at once during idle. With an idle of at most two frames, Next has already queued the
        /// disappearance and paused, so Stop only ends that pause and reports the stopping.
        /// </summary>
        public void Stop()
        {
            if (m_titleWnds[0].IdleSbDuration.TotalMilliseconds <= (2 * m_frameDuration))
            {
                RaiseOnTitleAnimationPause(this, false, 0);

                // For the case of a very short idle.
                if (null != OnTitleAnimationStopping)
                {
                    OnTitleAnimationStopping(this);
                }
            }
            else
            {
                m_storyboardQueue.Enqueue(GeneralBackgroundWindow.TitleWindowStoryboardTypes.DisappearanceSb);
            }
        }

        /// <summary>
        /// Stops the poller, signals the stop event that ends frame production, asks each
        /// dispatcher to shut down so its thread can release the window, and waits one second per
        /// thread before aborting it. The slots are cleared so Start can create new threads.
        /// </summary>
        public void Abort()
        {
            // Stop check goals thread
            StopDataUpdating();
            // Stop animation thread
            m_animationStopEvent.Set();
            for (Int32 i = 0; i < m_titleWndsCount; ++i)
            {
                if (null != m_regionAnimationThreadDispatcher[i])
                {

                    m_regionAnimationThreadDispatcher[i].BeginInvokeShutdown(DispatcherPriority.Normal);
                }
                if (null != m_regionAnimationThreads[i])
                {
                    try
                    {

                        if (!m_regionAnimationThreads[i].Join(1000))
                        {
                            m_regionAnimationThreads[i].Abort();
                        }
                    }
                    catch
                    {

                        // WE ON THE EDGE.
                    }
                }

                m_regionAnimationThreads[i] = null;
                m_regionAnimationThreadDispatcher[i] = null;
            }
        }

        /// <summary>
        /// Reads configuration from the plugin XML element; missing attributes come back as empty
        /// strings, and the same database address goes to this plug-in and to the table manager.
        /// </summary>
        public void Load(XmlElement pluginElement)
        {
            if (null == pluginElement)
            {

                return;
            }

            m_xamlFile = pluginElement.GetAttribute(@"XamlFile");

            m_dataBaseAddress = pluginElement.GetAttribute(@"DataBaseAddr");
            m_tableManager.DataBaseAddress = pluginElement.GetAttribute(@"DataBaseAddr");

            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShowPreview).ToString(), out _bShowPreview))
            {

                _bShowPreview = true;
            }
        }

        public void Save(XmlElement pluginElement)
        {
            if (null == pluginElement)
            {

                return;
            }

            pluginElement.SetAttribute(@"XamlFile", m_xamlFile);

            pluginElement.SetAttribute(@"DataBaseAddr", m_dataBaseAddress);
            pluginElement.SetAttribute(@"DataBaseAddr", m_tableManager.DataBaseAddress);
            pluginElement.SetAttribute(s_xmlFieldShowPreview, _bShowPreview.ToString());

        }

        public void SetXAML(string fileName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shows the settings dialog with the current values. Only a dialog result of true copies
        /// them back, and the XAML path is stored relative to the project path.
        /// </summary>
        public void ShowConfigDialog(Window owner, out bool bOk)
        {
            bOk = true;

            GeneralBackgroundPluginConfigDialog dlg = new GeneralBackgroundPluginConfigDialog();
            dlg.XamlFile = GetFullPath(m_xamlFile);
            dlg.UseDefaultXaml = m_bUseDefaultFile;
            dlg.DatabaseAddr = m_dataBaseAddress;
            dlg.ShowPreview = _bShowPreview;

            dlg.Plugin = this;
            dlg.Owner = owner;
            bool? result = dlg.ShowDialog();
            if (bOk = result.GetValueOrDefault() && result.HasValue)
            {
                m_xamlFile = MakeRelativePath(m_projectPath, dlg.XamlFile);
                m_bUseDefaultFile = dlg.UseDefaultXaml;

                m_dataBaseAddress = dlg.DatabaseAddr;
                m_tableManager.DataBaseAddress = dlg.DatabaseAddr;

                _bShowPreview = dlg.ShowPreview;
            }
        }

        public void ShowRunTimeConfigDialog(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
        }

        /// <summary>
        /// Takes the play-time source used for timer and period fields; it is rejected while data
        /// updating runs. An object without ISLVHLSportTime leaves the time fields unset.
        /// </summary>
        public void SetTimerObject(
            [MarshalAs(UnmanagedType.IUnknown)]
		    [In] object timerObject)
        {
            if (null != m_updateThread)
            {

                throw new InvalidOperationException();
            }
            m_sportTime = timerObject as ISLVHLSportTime;
        }

        // Helper function to set current project path
        virtual public void SetCurrentProjectPath(string projPath)
        {

            m_projectPath = projPath;
        }

        #endregion ITitlePlugin Members

        #region ICloneable Members

        /// <summary>
        /// Copies configuration only; the copy has no threads, windows, fifo or pool, and must be
        /// initialized on its own.
        /// </summary>
        public object Clone()
        {
            GeneralBackgroundPlugin plugin = new GeneralBackgroundPlugin();
            {
                plugin.XamlFile = XamlFile;
                plugin.m_bUseDefaultFile = m_bUseDefaultFile;
                plugin.m_dataBaseAddress = m_dataBaseAddress;
                plugin.m_tableManager.DataBaseAddress = m_tableManager.DataBaseAddress;
                plugin.m_projectPath = m_projectPath;

                plugin._bShowPreview = _bShowPreview;
            }
            return plugin;
        }

        #endregion ICloneable Members

        #region ITitlePlugin2 Members

        /// <summary>
        /// Validates xaml file.
        /// </summary>
        /// <param name="elements">Elements that should be absent in xaml file.</param>
        /// <param name="state">Plugin state.</param>
        public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {

            // Get absoulte path to file
            string fileName = GetFullPath(m_xamlFile);
            CheckXAML(fileName, elements, out state);
        }

        public void GetXamlFile(out string fileName)
        {
            fileName = GetFullPath(m_xamlFile);
        }

        #endregion ITitlePlugin2 Members

        #region ITitlePlugin3 Members

        public event OnTitleAnimationPauseHandler OnTitleAnimationPaused;

        public event OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;

        // Both teams come from the game database; this plug-in takes nothing from the host's selection.
        public void SetDataObject(ITitleDataObject obj)
        {
        }

        #endregion ITitlePlugin3 Members

        #region ITitlePluginWithPreview Members

        /// <summary>
        /// Stops data updating and the preview animation, then detaches the preview control from
        /// the parent's canvas; viewbox children are cleared because ShowPreview placed the control
        /// inside one.
        /// </summary>
        public void HidePreview()
        {

            if (null == _previewWnd)
            {

                return;
            }

            StopDataUpdating();

            _previewWnd.StopPreviewAnimation();

            UserControl ctrl;
            _previewWnd.GetUserControl(out ctrl);
            if (null == _previewParentWnd)
            {

                return;
            }

            Canvas canvas = _previewParentWnd.Content as Canvas;
            if (null != canvas)
            {

                foreach (UIElement element in canvas.Children)
                {

                    Viewbox box = element as Viewbox;
                    if (null != box)
                    {

                        box.Child = null;
                    }
                }
                canvas.Children.Remove(ctrl);
            }
        }

        /// <summary>
        /// Builds a separate preview window, loads team data and one score reading by starting and
        /// then stopping data updating, fills time fields, and places the control in the first
        /// Viewbox found on the parent's Canvas. Without such a Viewbox the preview is not attached
        /// and no animation starts.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {

            _previewWnd = new GeneralBackgroundWindow(this);

            if (null == _previewWnd)
            {

                throw new OutOfMemoryException("GeneralBackgroundPlugin::ShowPreview Unalbe to allocate preview window.");
            }

            string fullPathToXamlFile = GetFullPath(m_xamlFile);
            if (string.IsNullOrEmpty(fullPathToXamlFile))
            {
                throw new NullReferenceException(@"GeneralBackgroundPlugin::ShowPreview Preview Xaml file isn't selected");
            }

            _previewWnd.LoadXaml(fullPathToXamlFile);

            UserControl ctrl;

            _previewWnd.GetUserControl(out ctrl);


            if (null == ctrl)
            {

                throw new NullReferenceException("GeneralBackgroundPlugin::ShowPreview Unable to initialize preview title window in general background plug-in.");
            }

            StartDataUpdating();

            if (null != m_sportTime)
            {
                double dblTime;
                uint nPeriod;
                int nRunning;
                m_sportTime.GetPlayTime(out nPeriod, out dblTime, out nRunning);

                // get Period for both title windows
                _previewWnd.PeriodNum = nPeriod.ToString();
                {
                    foreach (string PeriodName in _previewWnd.PeriodNames)
                    {
                        string key = string.Format("Period_{0}_{1}", nPeriod, PeriodName);
                        string PeriodID = string.Format("Period_{0}", PeriodName);
                        if (m_tableManager.GameInfoDict.ContainsKey(key))
                        {

                            _previewWnd.SetTextBlockText(PeriodID, m_tableManager.GameInfoDict[key]);
                        }
                    }
                }

                // Same formatting as the animation threads: whole seconds only, shown as minutes
                // and two-digit seconds.
                TimeSpan time = new TimeSpan(0, 0, (int)dblTime);

                _previewWnd.Timer = time.Minutes.ToString("0") + ":" + time.Seconds.ToString("00");
                _previewWnd.Time = System.DateTime.Now.ToString("HH:mm");
            }

            // Goals
            _previewWnd.Team1Goals = m_titleWindowParams.Team1Goals;
            _previewWnd.Team2Goals = m_titleWindowParams.Team2Goals;

            StopDataUpdating();
            Canvas canvas = parent.Content as Canvas;
            if (null != canvas)
            {

                foreach (UIElement element in canvas.Children)
                {

                    Viewbox box = element as Viewbox;
                    if (null != box)
                    {
                        _previewParentWnd = parent;
                        box.Child = ctrl;
                        _previewWnd.StartPreviewAnimation();

                        break;
                    }
                }
            }
        }

        public bool IsShowPreview()
        {
            return _bShowPreview;
        }

        #endregion ITitlePluginWithPreview Members

        #region ITitlePlugin4 Members

        /// <summary>
        /// True once SetFifoPool has accepted a pool.
        /// </summary>
        public bool UseFifoPool
        {
            get
            {
                return (null != _fifoPool);
            }
        }

        /// <summary>
        /// Allowed only before Initialize creates the thread arrays, and only the first non-null
        /// pool is taken. Any own fifo is deinitialized so InitializeTitleWnd will fetch one from
        /// the pool.
        /// </summary>
        public void SetFifoPool(FifoPool fifoPool)
        {

            if (null != m_regionAnimationThreads)
            {

                throw new InvalidOperationException("GeneralBackgroundPlugin::SetFifoPool Unable to set fifo pool because TitlePlugin object is in the wrong state.");
            }

            if(null == _fifoPool && null != fifoPool)
            {

                if (null != m_regionFifo)
                {
                    m_regionFifo.Deinitialize();
                }
                m_regionFifo = null;
                _fifoPool = fifoPool;
            }
        }

        public void GetFifoPool(out FifoPool fifoPool)
        {

            fifoPool = _fifoPool;
        }

        /// <summary>
        /// Returns a pooled fifo; with an own fifo nothing happens here.
        /// </summary>
        public void ReleaseFifo()
        {

            if (null != _fifoPool)
            {

                if (null != m_regionFifo)
                {

                    _fifoPool.ReleaseFifo(m_regionFifo);
                }
            }
        }

        #endregion ITitlePlugin4 Members

    }
}
