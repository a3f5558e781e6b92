/*
 * Runs as a Windows service that exposes SLAdsRemove through a WCF ServiceHost and keeps a shared
 * static list of Player objects, each identified by a player ID and built from a config string.
 * OnStart creates an SLAdsRemove and calls OnServiceStart, which checks that several COM
 * components can be created, keeps one movie creator and rebuilds players from registry values. A
 * background thread then opens the host, and every SLAdsRemove instance it creates uses the same
 * static fields. SetConfig and SetState change players and then write the whole list back to the
 * registry. OnStop closes the host, then switches every player to Bypass and disposes it.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

using MovieListLibraryLib;

namespace TellaNex
{
    /// <summary>
    /// All fields are static, so the instance built in OnStart and any instances the ServiceHost
    /// creates share one player list, one init flag and one movie creator.
    /// </summary>
    public class SLAdsRemove : ISLAdsRemove
    {
        /// <summary>
        /// Set only after all four COM checks in OnServiceStart succeed; while false, GetState
        /// reports the service as Error and GetError returns m_szErrorInfo for every ID.
        /// </summary>
        static bool m_bInited = false;
        /// <summary>
        /// Holds the name of the first component that failed to create, or "No errors" after a
        /// successful start; GetError returns it when the service is not initialized or the ID is
        /// empty.
        /// </summary>
        static string m_szErrorInfo = "ERROR";
        /// <summary>
        /// Also serves as the lock for the list and for initialization; code that works on a single
        /// Player locks that Player object separately.
        /// </summary>
        static List<Player> m_Players = new List<Player>();

        /// <summary>
        /// GetState indexes this array with the int value of a player's state, so it needs an entry
        /// for every state value a player can return; a value above 4 would throw. RestorePlayers
        /// treats stored values 2 and 3, "Live" and "Task" here, as running.
        /// </summary>
        static string[] szStateName = new string[] {
            "None",
            "Bypass",
            "Live",
            "Task",
            "Error"
        };

        /// <summary>
        /// Null until OnServiceStart succeeds and again after OnServiceStop; GetSettings then gets
        /// no filter lines, and GetPreview passes null to the player.
        /// </summary>
        static ISLTMMovieCreator m_MLCreator = null;

        public SLAdsRemove()
        {
        }

        /// <summary>
        /// Returns true at once if already initialized. Each check creates a COM object and, except
        /// the last, releases it immediately, because only whether creation succeeds matters. The
        /// first failure records its text and returns false with m_bInited still false, so a later
        /// call repeats every check from the start.
        /// </summary>
        internal bool OnServiceStart()
        {
            lock (m_Players)
            {
                if (m_bInited) return true;

                try
                {
                    Trace.WriteLine("TellaNex::Check FDExtMgr");
                    FDExtSrvdLib.FDExtMgr FDmgr = new FDExtSrvdLib.FDExtMgr();
                    Marshal.ReleaseComObject(FDmgr);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("TellaNex::Check FDExtMgr exception: {0}", ex.Message));
                    m_szErrorInfo = "No FDExtMgr";
                    return false;
                }

                try
                {
                    Trace.WriteLine("TellaNex::Check SLTMVideoPlayer4TE_OEM");
                    SLTMPlaybackLib.SLTMVideoPlayer4TE_OEM TEPlBack = new SLTMPlaybackLib.SLTMVideoPlayer4TE_OEM();
                    Marshal.ReleaseComObject(TEPlBack);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("TellaNex::Check SLTMVideoPlayer4TE_OEM exception: {0}", ex.Message));
                    m_szErrorInfo = "No SLTMVideoPlayer4TE_OEM";
                    return false;
                }

                try
                {
                    Trace.WriteLine("TellaNex::Check SLGPIMgr");
                    SLGPISERVERDLib.SLGPIMgr GPIMgr = new SLGPISERVERDLib.SLGPIMgr();
                    Marshal.ReleaseComObject(GPIMgr);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("TellaNex::Check SLGPIMgr exception: {0}", ex.Message));
                    m_szErrorInfo = "No SLGPIMgr";
                    return false;
                }

                try
                {
                    Trace.WriteLine("TellaNex::Check SLTMMovieCreator");
                    // Unlike the earlier checks, this object is kept for the life of the service
                    // and is released only in OnServiceStop.
                    m_MLCreator = new SLTMMovieCreator();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("TellaNex::Check SLTMMovieCreator exception: {0}", ex.Message));
                    m_szErrorInfo = "No SLTMMovieCreator";
                    return false;
                }

                // The flag is set before restoring, and RestorePlayers' result is ignored, so a
                // missing or unreadable registry key does not stop initialization.
                m_szErrorInfo = "No errors";
                m_bInited = true;

                Trace.WriteLine("TellaNex::Restore player's state");
                // RestorePlayers adds to m_Players without taking the lock itself; it depends on
                // the lock held here. The nested locks in FindPlayer succeed because Monitor locks
                // are reentrant on the same thread.
                RestorePlayers();

                return true;
            }
        }

        /// <summary>
        /// Every player is put into Bypass before it is disposed, then the list is emptied and the
        /// shared creator released, all under the list lock.
        /// </summary>
        internal void OnServiceStop()
        {
            lock (m_Players)
            {
                foreach (Player player in m_Players)
                {
                    player.SetState(enumSLAdsRemoverState.Bypass);
                    player.Dispose();
                }

                m_Players.Clear();

                if (m_MLCreator != null)
                {
                    Marshal.ReleaseComObject(m_MLCreator);
                    m_MLCreator = null;
                }
            }
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive string compare that returns the first player
        /// with that ID, or null.
        /// </summary>
        private Player FindPlayer(string szPlayerID)
        {
            lock (m_Players)
            {
                foreach (Player player in m_Players)
                {
                    if (player.PlayerID() == szPlayerID)
                        return player;
                }
                return null;
            }
        }

        /// <summary>
        /// Compares by reference to skip the given player and returns true if any other listed
        /// player reports the same device name. Callers use it only after InitPlayer fails, to mark
        /// the failure as a busy device.
        /// </summary>
        private bool FindTheSameDevice(Player ThePlayer)
        {
            string szDeviceName = ThePlayer.DeviceName();
            lock (m_Players)
            {
                foreach (Player player in m_Players)
                {
                    if (player != ThePlayer && szDeviceName == player.DeviceName())
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Three paths: an empty or null config deletes the player with that ID; a known ID tries
        /// ChangeConfig, then a full InitPlayer on the same object; an unknown ID creates a new
        /// Player. Example: on an empty list, ("P1","cfg") adds P1 and returns its InitPlayer
        /// result, ("P1","") removes and disposes it and returns true, and a second ("P1","")
        /// returns false.
        /// </summary>
        private bool SetConfigLocal(string szPlayerID, string szConfig)
        {
            if (szPlayerID == null || szPlayerID == "")
                return false;

            Player newPlayer;
            Player found;
            // szConfig == null - delete config
            if (szConfig == null || szConfig == "")
            {
                found = FindPlayer(szPlayerID);
                if (found == null)
                    return false;

                lock (m_Players)
                {
                    // Removed from the list before disposal, so later FindPlayer calls no longer
                    // return it.
                    m_Players.Remove(found);
                }

                lock (found)
                {
                    found.Dispose();
                }
                return true;
            }

            found = FindPlayer(szPlayerID);
            if (found != null)
            {
                lock (found)
                {
                    // A config change is tried first; only if it fails is the whole player
                    // reinitialized with the same ID.
                    if (found.ChangeConfig(szConfig))
                        return true;

                    if (found.InitPlayer(szPlayerID, szConfig))
                        return true;

                    // The device-busy error is set only after both ChangeConfig and InitPlayer
                    // have failed and another player holds the same device.
                    if (FindTheSameDevice(found))
                        found.SetErrorDeviceBusy();
                    return false;
                }
            }

            // new PlayerID
            newPlayer = new Player();
            // InitPlayer runs before the list lock is taken, so the list is not held while the
            // player initializes. The new player is added even when init fails, so GetError can
            // report why, and a later SetConfig with this ID takes the existing-player path.
            bool Success = newPlayer.InitPlayer(szPlayerID, szConfig);
            if (!Success && FindTheSameDevice(newPlayer))
                newPlayer.SetErrorDeviceBusy();

            lock (m_Players)
            {
                m_Players.Add(newPlayer);
                return Success;
            }
        }
                
        /// <summary>
        /// Writes "PlayerCnt" plus three values per player, numbered from 1. Example: with two
        /// players it writes PlayerCnt=2, Player1_ID, Player1_Config, Player1_State, Player2_ID,
        /// Player2_Config, Player2_State. Entries beyond the count are left in place but never read
        /// back. All errors are swallowed, so a failed save does not change the result of SetConfig
        /// or SetState.
        /// </summary>
        private void SavePlayers()
        {
            try
            {
                SLRegServiceLib.SLLocalMachineKey lmKey = new SLRegServiceLib.SLLocalMachineKey();

                lmKey.Create("TellaNex");

                lock (m_Players)
                {
                    lmKey.SetDWORDValue("PlayerCnt", (uint)m_Players.Count);
                    for (int i = 0; i < m_Players.Count; i++)
                    {
                        // Locks each player while reading its config and state, the same lock
                        // SetConfigLocal and SetState hold while changing it.
                        lock (m_Players[i])
                        {
                            try
                            {
                                Player player = m_Players[i];
                                string szConfig = player.GetConfig();
                                double fTimer;
                                // The timer value is read only because GetState requires the out
                                // parameter; it is not stored.
                                enumSLAdsRemoverState State = player.GetState(out fTimer);

                                lmKey.SetStringValue(string.Format("Player{0}_ID", i + 1), player.PlayerID(), 1);
                                lmKey.SetStringValue(string.Format("Player{0}_Config", i + 1), szConfig, 1);
                                lmKey.SetDWORDValue(string.Format("Player{0}_State", i + 1), (uint)State);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                lmKey.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads PlayerCnt and then each numbered entry, skipping entries with an empty ID or
        /// config and IDs already in the list. Each entry is read in its own try, so one bad entry
        /// skips only itself. Returns false only when the key object cannot be created or opened;
        /// if PlayerCnt cannot be read, no players are restored but the key is still closed.
        /// </summary>
        private bool RestorePlayers()
        {
            try
            {
                SLRegServiceLib.SLLocalMachineKey lmKey = new SLRegServiceLib.SLLocalMachineKey();

                lmKey.Open("TellaNex", 0x20019u); // KEY_READ

                try
                {
                    uint cnt;
                    lmKey.QueryDWORDValue("PlayerCnt", out cnt);
                    for (uint i = 0; i < cnt; i++)
                    {
                        try
                        {
                            string szID = null;
                            string szConfig = null;
                            uint nState = 0;

                            lmKey.QueryStringValue(string.Format("Player{0}_ID", i + 1), out szID);
                            lmKey.QueryStringValue(string.Format("Player{0}_Config", i + 1), out szConfig);
                            lmKey.QueryDWORDValue(string.Format("Player{0}_State", i + 1), out nState);
                            // Restore players
                            if (szID != null && szID != "" && szConfig != null && szConfig != "" && FindPlayer(szID) == null)
                            {
                                Player newPlayer = new Player();
                                // As in SetConfigLocal, a player whose init fails is still added
                                // so its error stays visible.
                                bool Success = newPlayer.InitPlayer(szID, szConfig);
                                if (!Success && FindTheSameDevice(newPlayer))
                                    newPlayer.SetErrorDeviceBusy();

                                m_Players.Add(newPlayer);

                                // Only stored states 2 and 3 restart a player, and both restart it
                                // as Live, so a player saved in Task comes back Live; other
                                // players keep whatever state InitPlayer gives them.
                                if (nState == 2 || nState == 3)
                                    newPlayer.SetState(enumSLAdsRemoverState.Live);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                lmKey.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        // ISLAdsRemove members

        public string GetDevices(int lcid)
        {
            // Returns one line per capture device in the form "board regname<TAB>translated board
            // friendly name<LF>", or an empty string when the manager cannot be created. lcid is
            // passed to the translation as uint.
            string szDevices = "";
            try
            {
                FDExtSrvdLib.FDExtMgr FDmgr = new FDExtSrvdLib.FDExtMgr();
                int cObjects = FDmgr.FDObjectsCount;

                int nIndex = 0;
                while (nIndex < cObjects)
                {
                    // get next validobj slot number from 1st index at 0, ex. 0, 2, 3, 5, and etc
                    try
                    {
                        // nIndex is passed by ref, and the call moves it to the next valid slot,
                        // so the loop ends when the index reaches the object count. Any exception
                        // ends the loop, and the lines collected so far are kept.
                        FDExtSrvdLib.CFDObjectInfo ObjInfo = FDmgr.get_NextValidFDObjectInfo(ref nIndex, FDExtSrvdLib.CFDObjType.VideoInCapture);

                        FDExtSrvdLib.CFDObjectInfo TranslatedInfo = ObjInfo;
                        FDmgr.TranslateFDObjectInfo((uint)lcid, ref TranslatedInfo);

                        // The first two fields come from the untranslated info and the last two
                        // from the translated copy.
                        szDevices += string.Format("{0} {1}\t{2} {3}\n", Player.wchar2string(ObjInfo.m_BoardName), Player.wchar2string(ObjInfo.m_FDObjRegName),
                                                                         Player.wchar2string(TranslatedInfo.m_BoardName), Player.wchar2string(TranslatedInfo.m_FDObjFriendlyName));
                    }
                    catch
                    {
                        break;
                    }
                }
                Marshal.ReleaseComObject(FDmgr);
            }
            catch
            {
            }
            return szDevices;
        }

        public string GetSignals(int lcid)
        {
            string szSignals = "";
            try
            {
                // lcid is not used here. Each line is the GPI name twice, separated by a tab.
                SLGPISERVERDLib.SLGPIMgr GPimgr = new SLGPISERVERDLib.SLGPIMgr();

                // nCapTypes specifies the types of enumerated GPI objects. 
                int nCapTypes = 4098;

                // Rescan the GPI objects with the specified capability types. 
                GPimgr.Rescan(nCapTypes);

                // Get the count of all SL GPI objects in the GPIMgr. 
                // <pnCount> - out, count of SL GPI objects. 
                int pnCount;
                GPimgr.GetCountOfGPIs(out pnCount);

                int nIndex = 0;
                while (nIndex < pnCount)
                {
                    string szName = null;
                    SLGPISERVERDLib.CGPITypes nType = SLGPISERVERDLib.CGPITypes.SL_GPI_UNKOWN;
                    GPimgr.GetNextValidGPIInfo(ref nIndex, ref szName, ref nType);

                    // An empty or null name ends the loop early, even if the index has not reached
                    // the count.
                    if (szName == null || szName == "")
                        break;

                    szSignals += string.Format("{0}\t{0}\n", szName);
                }
                Marshal.ReleaseComObject(GPimgr);
            }
            catch
            {
            }
            return szSignals;
        }

        public string GetSettings()
        {
            string szSettings = "";
            try
            {
                // Save DirectShow filters
                ISLTMMovieTypes MLTypes = (m_MLCreator as ISLTMMovieTypes);

                // Each filter string is split on '|' and element 1 is used. If a string has no
                // '|', or m_MLCreator is null, the exception is caught and both filter lines are
                // left out.
                string[] LogoFilters = MLTypes.GetFilter((SLTMMovieType)SLTMMovieType.sltmUser_VideoLogo).Split('|');
                string[] TaskFilters = MLTypes.GetFilter((SLTMMovieType)SLTMMovieType.sltmUser_VideoTask).Split('|');

                // {0} appears twice, so the task filter list starts with the logo patterns.
                // Example: logo "Logos|*.png" and task "Tasks|*.tsk" give "LogoFilters=*.png" and
                // "TaskFilters=*.png;*.tsk;*.SLBlock".
                szSettings = string.Format("LogoFilters={0}\nTaskFilters={0};{1};*.SLBlock\n",  LogoFilters[1], TaskFilters[1]);
            }
            catch { }

            // Save licenses info
            int nTotalLic = 0;
            int nFreeLic = 0;
            int nUsedLic = 0;

            // License counts come from the first listed player if there is one, otherwise from a
            // temporary COM player; if neither works, all three stay 0.
            Player OneRunning = null;
            lock (m_Players)
            {
                if (m_Players.Count > 0)
                    OneRunning = m_Players[0];
            }

            // This call is not inside a try, so an exception from the player reaches the caller,
            // unlike the temporary-player path.
            if (OneRunning != null)
                OneRunning.GetLicInfo(out nTotalLic, out nFreeLic, out nUsedLic);
            else
            {
                try
                {
                    SLAdsRemoveInstanceLib.SLAdsRemPlayer TmpPlayer = new SLAdsRemoveInstanceLib.SLAdsRemPlayer();
                    if (TmpPlayer != null)
                    {
                        TmpPlayer.GetLicInfo(ref nTotalLic, ref nFreeLic, ref nUsedLic);
                        Marshal.ReleaseComObject(TmpPlayer);
                    }
                }
                catch
                {}
            }

            szSettings += string.Format("LicTotal={0}\nLicFree={1}\nLicUsed={2}\n", nTotalLic, nFreeLic, nUsedLic);

            return szSettings;
        }

        public string Browse(string path, string filter)
        { 
            string szFiles = "";

            try
            {
                // With no path, the drive roots are returned: each "C:\" becomes "C:" followed by
                // a line feed, so each drive ends up on its own line.
                if (path == null || path == "")
                {
                    // Returns the names of the logical drives on the current computer in the form "<drive>:\". 
                    // An example of the return value is "C:\". 
                    string[] drives = Directory.GetLogicalDrives();
                    for (int i = 0; i < drives.Count(); i++)
                    {
                        szFiles += drives[i].Replace('\\', '\n');
                    }
                }
                else if (filter == null || filter == "")
                {
                    // With a path but no filter, only subdirectory names are listed. A trailing
                    // backslash is always appended to the path.
                    string[] direcory = Directory.GetDirectories(path + "\\");
                    for (int i = 0; i < direcory.Count(); i++)
                    {
                        szFiles += Path.GetFileName(direcory[i]) + '\n';
                    }
                }
                else
                {
                    char[] delimiterChars = { ';' };
                    // With a filter, each ';'-separated pattern is reduced to its extension; for
                    // example "*.mp4;*.ts" becomes ".mp4" and ".ts". A file is listed if its
                    // extension matches any of them, ignoring case.
                    string[] ext = filter.Split(delimiterChars);
                    for (int i = 0; i < ext.Count(); i++)
                    {
                        ext[i] = Path.GetExtension(ext[i]);
                    }

                    string[] files = Directory.GetFiles(path + "\\");
                    for (int i = 0; i < files.Count(); i++)
                    {
                        string ff = Path.GetExtension(files[i]);
                        for (int j = 0; j < ext.Count(); j++)
                        {
                            if (String.Compare(ext[j], ff, true) == 0)
                            {
                                szFiles += Path.GetFileName(files[i]) + '\n';
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Any exception, such as a missing path, returns the names collected before it, or an
            // empty string.
            return szFiles;
        }

        // Create / modify / delete config
        public bool SetConfig(string szPlayerID, string szConfig)
        {
            // The registry is rewritten after every call, whether or not the change succeeded.
            bool Success = SetConfigLocal(szPlayerID, szConfig);
            SavePlayers();
            return Success;
        }
        public string GetConfig(string szPlayerID)
        {
            // Returns an empty string for an unknown ID.
            Player found = FindPlayer(szPlayerID);
            if (found != null) 
            {
                lock (found)
                {
                    return found.GetConfig();
                }
            }
            else
                return "";
        }

        public bool SetState(string szPlayerID, enumSLAdsRemoverState nState)
        {
            bool Success = false;
            Player found = FindPlayer(szPlayerID);
            if (found != null) 
            {
                lock (found)
                {
                    Success = found.SetState(nState);
                }
            }

            // Saved even when the ID was not found, in which case false is returned.
            SavePlayers();

            return Success;
        }

        public string GetState()
        {
            lock (m_Players)
            {
                // The first line reports the service itself; each following line describes one
                // player. The list lock is held for the whole build.
                if (!m_bInited)
                    return "PlayerID=Service;State=Error\n";

                string szState = "PlayerID=Service;State=OK\n";
                foreach (Player player in m_Players)
                {
                    double fTimer = 0.0;
                    // Return szStateName[enumSLAdsRemoverState]
                    int state = (int)player.GetState(out fTimer);

                    // Timeout uses "F0", so the timer is rounded to a whole number; for example,
                    // 12.6 becomes "13".
                    szState += string.Format("PlayerID={0};State={1};PreviewFrame={2};Timeout={3};ConfigCount={4}\n", player.PlayerID(), szStateName[state], 
                                             player.PreviewFrameNumber(), fTimer.ToString("F0"), player.Version());
                }
                return szState;
            }
        }

        public string GetError(string szPlayerID)
        {
            // Service-level errors take priority over player errors, and an empty ID always
            // returns the service error text.
            if (!m_bInited || szPlayerID == null || szPlayerID == "")
                return m_szErrorInfo;

            Player found = FindPlayer(szPlayerID);
            if (found != null) 
            {
                lock (found)
                {
                    return found.GetError();
                }
            }
            return "Wrang player ID";

        }

        /// <summary>
        /// The frame index is passed by ref, so the player can change it. Unlike the other
        /// per-player calls, this one does not lock the player. Returns null for an unknown ID.
        /// </summary>
        public byte[] GetPreview(string szPlayerID, int nSourceType, ref uint nFrameIndex)
        {
            Player found = FindPlayer(szPlayerID);
            if (found != null) 
            {
                return found.GetImage(m_MLCreator, nSourceType, ref nFrameIndex);
            }
            return null;
        }
    }

    /// <summary>
    /// Installs the process as an automatically started LocalSystem service. ServiceName must match
    /// the name set in InitializeComponent.
    /// </summary>
    [RunInstaller(true)]
    public class SLARInstaller : Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;

        public SLARInstaller()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            processInstaller.Account = ServiceAccount.LocalSystem;
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            serviceInstaller.ServiceName = "TellaNex";
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }
    }

    public class SLAdsRemoverService : ServiceBase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "TellaNex";
        }
        #endregion

        /// <summary>
        /// Assigned on the host-init thread and read by OnStop on the service thread.
        /// </summary>
        ServiceHost serviceHost = null;
        SLAdsRemove remover = null;

        public SLAdsRemoverService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        
        /// <summary>
        /// OnServiceStart's result is ignored, so the service keeps running after a failed
        /// component check, and GetState then reports State=Error.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                Trace.WriteLine("TellaNex::OnStart in");

                remover = new SLAdsRemove();
                remover.OnServiceStart();

                Trace.WriteLine("TellaNex::OnStart new SLGraphScheduler()");
                Trace.WriteLine(string.Format("TellaNex::OnStart sync context = {0}",
                                              System.Threading.SynchronizationContext.Current != null ? System.Threading.SynchronizationContext.Current.ToString() : "-1"));

                // The host is opened on a background thread, so OnStart does not wait for it. If
                // creating or opening the host fails, the host is aborted and Stop() is called,
                // which runs OnStop.
                ThreadStart initJob = () =>
                    {
                        try
                        {
                        serviceHost = new ServiceHost(typeof(SLAdsRemove));
                        Trace.WriteLine("TellaNex::OnStart::initThread ServiceHost created");
                        serviceHost.Open();
                        Trace.WriteLine("TellaNex::OnStart::initThread serviceHost opened");
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("TellaNex::OnStart::initThread exception: {0}", ex.Message));
                            if (serviceHost != null)
                            {
                                serviceHost.Abort();
                            }
                            Stop();
                        }
                        return;
                    };

                Thread tInit = new Thread(initJob);
                tInit.IsBackground = true;
                tInit.Name = "ServiceHostInitThread";
                tInit.Start();

                Trace.WriteLine("TellaNex::OnStart out");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TellaNex::OnStart exception: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// The host is closed before the players are released, so no client calls arrive while
        /// players are being disposed. If Close throws, the host is aborted instead. Other errors
        /// are swallowed so the stop completes.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                if (serviceHost != null)
                {
                    try
                    {
                        serviceHost.Close();
                    }
                    catch
                    {
                        serviceHost.Abort();
                    }
                }
                serviceHost = null;

                if (remover != null)
                    remover.OnServiceStop();
                remover = null;
            }
            catch
            {}
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] 
            { 
                new SLAdsRemoverService() 
            };
            // Blocks while the service control manager dispatches start and stop requests to the
            // service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
