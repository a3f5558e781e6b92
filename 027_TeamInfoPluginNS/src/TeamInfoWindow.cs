/*
 * Binds a TitleWindowBase to a XAML UserControl that shows team text fields and a logo, and plays
 * its three storyboards frame by frame. CheckXamlInternal parses a candidate file and lists which
 * named elements and storyboard resources it contains. LoadCtrlsInternal takes references to those
 * controls from a loaded control and throws if a storyboard or its Duration is missing. The text
 * properties and setTeamLogo marshal to the dispatcher of m_titleWndCtrl when called from another
 * thread, SetAnimationFrame positions the current storyboard on mainCanvas at frame number times
 * 20 ms, and ResetCtrlsInternal drops the references again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

using TitlePluginsInterfaces;

namespace TeamInfoPluginNS
{
  /// <summary>
  /// Until LoadCtrlsInternal has found the matching controls, the text properties read as empty
  /// strings and their setters do nothing.
  /// </summary>
  public class TeamInfoWindow : TitleWindowBase
  {
    // states of visual data

    public enum TitleWindowStoryboardTypes { Stopped, AppearanceSb, DisappearanceSb, IdleSb }
    /// <summary>
    /// Records which storyboard m_currSB holds; SetAnimationFrame restarts a storyboard only when
    /// the requested type differs from this.
    /// </summary>
    private TitleWindowStoryboardTypes  m_currSbType = TitleWindowStoryboardTypes.Stopped;
    private Storyboard                  m_currSB = null;
    /// <summary>
    /// The last frame passed to SetAnimationFrame, multiplied by m_oneFrameTime to give the seek
    /// time.
    /// </summary>
    private int                         m_currSBFrame = 0;
    public enum TitleWindowAnimationState { Stopped, Appearance, Disappearance, Idle }

    /// <summary>
    /// Milliseconds per animation frame, so 50 frames make one second.
    /// </summary>
    private int m_oneFrameTime   = 20;

    /// <summary>
    /// Filled by LoadCtrlsInternal from each storyboard's Duration; they stay zero until then.
    /// </summary>
    private TimeSpan                   m_appearanceSbDuration;
    private TimeSpan                   m_disappearanceSbDuration;
    private TimeSpan                   m_idleSbDuration;

    public TimeSpan AppearanceSbDuration { get { return m_appearanceSbDuration; } }
    public TimeSpan DisappearanceSbDuration { get { return m_disappearanceSbDuration; } }
    public TimeSpan IdleSbDuration { get { return m_idleSbDuration; } }

    // title controls

    private TextBlock           teamName = null;
    private TextBlock           teamShortName = null;
    private TextBlock           ban = null;
    private TextBlock           losses = null;
    private TextBlock           win = null;
    private Image               teamLogo = null;

    /// <summary>
    /// These are looked up as resources, not as named elements, and LoadCtrlsInternal requires all
    /// three.
    /// </summary>
    private Storyboard          appearanceSB = null;
    private Storyboard          disappearanceSB = null;
    private Storyboard          idleSB = null;

    public ITitlePlugin ParentTitlePlugin { get { return m_parentTitlePlugin; } }
    private TitlePluginsInterfaces.ITitlePlugin m_parentTitlePlugin;

    /// <summary>
    /// Each text property follows one pattern. With no control, the getter returns an empty string
    /// and the setter is ignored. Off the owning thread, the getter blocks on Dispatcher.Invoke to
    /// read Text there, while the setter queues the change with BeginInvoke and returns at once.
    /// Any exception is swallowed, so a failed read also yields an empty string.
    /// </summary>
    public string TeamName
    {
        get
        {
            if (teamName == null) { return ""; }

            try
            {
                // Comparing threads tells whether this call already runs on the thread that owns
                // the controls; if m_titleWndCtrl is null, the control is touched directly.
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    return (string)m_titleWndCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(delegate
                    {
                        return teamName.Text;
                    }), null);
                }
                else
                {
                    return teamName.Text;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        set
        {
            if (teamName == null) { return; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    // The new text appears only when the dispatcher processes this item, after the
                    // setter has returned.
                    m_titleWndCtrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                    {
                        teamName.Text = value;
                    }), value);
                }
                else
                {
                    teamName.Text = value;
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// Same dispatch pattern as TeamName, applied to the teamShortName TextBlock.
    /// </summary>
    public string TeamShortName
    {
        get
        {
            if (teamShortName == null) { return ""; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    return (string)m_titleWndCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(delegate
                    {
                        return teamShortName.Text;
                    }), null);
                }
                else
                {
                    return teamShortName.Text;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        set
        {
            if (teamShortName == null) { return; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                    {
                        teamShortName.Text = value;
                    }), value);
                }
                else
                {
                    teamShortName.Text = value;
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// Same dispatch pattern as TeamName, applied to the ban TextBlock.
    /// </summary>
    public string Ban
    {
        get
        {
            if (ban == null) { return ""; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    return (string)m_titleWndCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(delegate
                    {
                        return ban.Text;
                    }), null);
                }
                else
                {
                    return ban.Text;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        set
        {
            if (ban == null) { return; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                    {
                        ban.Text = value;
                    }), value);
                }
                else
                {
                    ban.Text = value;
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// Same dispatch pattern as TeamName, applied to the losses TextBlock.
    /// </summary>
    public string Losses
    {
        get
        {
            if (losses == null) { return ""; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    return (string)m_titleWndCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(delegate
                    {
                        return losses.Text;
                    }), null);
                }
                else
                {
                    return losses.Text;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        set
        {
            if (losses == null) { return; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                    {
                        losses.Text = value;
                    }), value);
                }
                else
                {
                    losses.Text = value;
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// Same dispatch pattern as TeamName, applied to the win TextBlock.
    /// </summary>
    public string Win
    {
        get
        {
            if (win == null) { return ""; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    return (string)m_titleWndCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(delegate
                    {
                        return win.Text;
                    }), null);
                }
                else
                {
                    return win.Text;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        set
        {
            if (win == null) { return; }

            try
            {
                if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                    {
                        win.Text = value;
                    }), value);
                }
                else
                {
                    win.Text = value;
                }
            }
            catch { }
        }
    }

    private string m_teamLogoFile = "";
    public string TeamLogoFile { get { return m_teamLogoFile; } }

    /// <summary>
    /// Loads the image at fileName into teamLogo, decoding it 200 pixels wide. Off the dispatcher
    /// that owns the controls, the load is queued with BeginInvoke and runs later. Without a
    /// teamLogo control, the method returns before recording the file name.
    /// </summary>
    public void setTeamLogo(string fileName)
    {
    if (teamLogo == null) { return; }

    if (m_titleWndCtrl != null && m_titleWndCtrl.Dispatcher != System.Windows.Threading.Dispatcher.CurrentDispatcher)
    {
        m_titleWndCtrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
        {
            System.Windows.Media.Imaging.BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            // fileName must be an absolute path or URI, because the Uri constructor is given no
            // base to resolve it against.
            logo.UriSource = new Uri(fileName);
            // Decoding to a width of 200 pixels limits memory use; with only the width set, the
            // height keeps the image's aspect ratio.
            logo.DecodePixelWidth = 200;
            logo.EndInit();
            teamLogo.Source = logo;
        }), null);
    }
    else
    {
        System.Windows.Media.Imaging.BitmapImage logo = new BitmapImage();
        logo.BeginInit();
        logo.UriSource = new Uri(fileName);
        logo.DecodePixelWidth = 200;
        logo.EndInit();
        teamLogo.Source = logo;
    }

    // Recorded as soon as the load is queued, so TeamLogoFile can name a file before its image is
    // shown.
    m_teamLogoFile = fileName;
    }

    /// <summary>
    /// Only stores the plugin; every control and storyboard stays null until LoadCtrlsInternal
    /// runs.
    /// </summary>
    public TeamInfoWindow(ITitlePlugin plugin)
	  {
		  m_parentTitlePlugin = plugin;
	  }

    /// <summary>
    /// Shows frame frameNum of the storyboard chosen by sbType. Changing the type stops the old
    /// storyboard and starts the new one paused at time zero. Every call then seeks to frameNum
    /// times 20 ms, so AppearanceSb with frame 25 seeks the appearance storyboard to 500 ms.
    /// Stopped sets m_currSB to null, so no seek happens. Repeating the same type only seeks.
    /// </summary>
    public void SetAnimationFrame(TitleWindowStoryboardTypes sbType, int frameNum)
    {
      // check if we need to change storyboard
      if (m_currSbType != sbType)
      {
        // we change it, so we must stop the old one
        if (m_currSB != null) { m_currSB.Stop(); }

        m_currSbType = sbType;
        switch (sbType)
        {
          case TitleWindowStoryboardTypes.AppearanceSb: m_currSB = appearanceSB; break;
          case TitleWindowStoryboardTypes.DisappearanceSb: m_currSB = disappearanceSB; break;
          case TitleWindowStoryboardTypes.IdleSb: m_currSB = idleSB; break;
          case TitleWindowStoryboardTypes.Stopped: m_currSB = null; break;
        }

        // and start the new one on the 0 time point
        if (m_currSB != null)
        {
          // isControllable true is needed so the following Pause and Seek calls on mainCanvas can
          // control this run; SnapshotAndReplace replaces animations already running on the same
          // properties.
          m_currSB.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
          // Paused at once, so the storyboard moves only through the seeks below and never by the
          // clock.
          m_currSB.Pause(mainCanvas);
        }
      }

      m_currSBFrame = frameNum;

      int time = m_currSBFrame * m_oneFrameTime;
      // The five-argument constructor takes days, hours, minutes, seconds and milliseconds, so
      // time counts milliseconds.
      TimeSpan ts = new TimeSpan(0, 0, 0, 0, time);

      if (m_currSB != null)
      {
        // SeekAlignedToLastTick takes effect immediately rather than at the next clock tick, so
        // the requested frame is applied within this call.
        m_currSB.SeekAlignedToLastTick(mainCanvas, ts, TimeSeekOrigin.BeginTime);
      }
     }

    /// <summary>
    /// Clearing first makes repeated calls rebuild the same four names instead of adding
    /// duplicates.
    /// </summary>
    protected override void FillRestrictedNames()
    {
      _restrictedNames.Clear();

      _restrictedNames.Add("teamName");
      _restrictedNames.Add("teamShortName");
      _restrictedNames.Add("ban");
      _restrictedNames.Add("win");
    }

    /// <summary>
    /// Parses fileName and fills absentElements with one entry for every checked element, whether
    /// found or not. The second constructor argument records presence and the third marks the entry
    /// as critical. The named TextBlocks and teamLogo are optional, while mainCanvas, the three
    /// storyboard resources and their Durations are critical.
    /// </summary>
    protected override void CheckXamlInternal(string fileName,
        List<AbsentElementDesc> absentElements, out PluginState state)
    {
      // Preset to Error so that the early return for a root that is not a UserControl reports
      // failure.
      state = PluginState.Error;

      // Cleared so that entries left in the caller's list do not mix into this result.
      absentElements.Clear();

      using (StreamReader xamlStream = new StreamReader(fileName))
      {
        // set base uri for the xaml parser

        ParserContext context = new ParserContext();
        // Relative URIs in the XAML, such as image sources, resolve against the file's folder. The
        // trailing separator makes Uri treat the last segment as a directory instead of replacing
        // it.
        context.BaseUri = new Uri(System.IO.Path.GetDirectoryName(fileName) + System.IO.Path.DirectorySeparatorChar);
        
        // A root of any other type makes the cast yield null.
        UserControl ctrl = XamlReader.Load(xamlStream.BaseStream, context) as UserControl;

        if (ctrl == null) { state = PluginState.Error; return; }

        if (!(ctrl.FindName("teamName") is TextBlock))
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='teamName' />", false, false));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='teamName' />", true, false));
        }

        if (!(ctrl.FindName("teamShortName") is TextBlock))
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='teamShortName' />", false, false));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='teamShortName' />", true, false));
        }

        if (!(ctrl.FindName("ban") is TextBlock))
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='ban' />", false, false));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='ban' />", true, false));
        }

        if (!(ctrl.FindName("losses") is TextBlock))
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='losses' />", false, false));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='losses' />", true, false));
        }

        if (!(ctrl.FindName("win") is TextBlock))
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='win' />", false, false));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='win' />", true, false));
        }

        if (!(ctrl.FindName("teamLogo") is Image))
        {
          absentElements.Add(new AbsentElementDesc("<Image x:Name='teamLogo' />", false, false));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<Image x:Name='teamLogo' />", true, false));
        }

        // Critical because SetAnimationFrame begins, pauses and seeks every storyboard against
        // mainCanvas.
        if (!(ctrl.FindName("mainCanvas") is Canvas))
        {
          absentElements.Add(new AbsentElementDesc("<Canvas x:Name='mainCanvas' />", false, true));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<Canvas x:Name='mainCanvas' />", true, true));
        }

        //-----

        Storyboard sb;

        // FindResource throws when the key is missing, so the catch turns that into null and the
        // resource is recorded as absent.
        try { sb = ctrl.FindResource("AppearanceStoryboard") as Storyboard; }
        catch { sb = null; }

        if (sb == null)
        {
          absentElements.Add(new AbsentElementDesc("<Storyboard x:Name='AppearanceStoryboard' />", false, true));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<Storyboard x:Name='AppearanceStoryboard' />", true, true));

          Duration dur = sb.Duration;
          // A storyboard without an explicit Duration reports Automatic, which has no TimeSpan;
          // LoadCtrlsInternal needs a fixed length, so this entry is critical.
          if (dur.HasTimeSpan == false)
          {
            absentElements.Add(new AbsentElementDesc("Duration in <Storyboard x:Name='AppearanceStoryboard' />", false, true));
          }
          else
          {
            absentElements.Add(new AbsentElementDesc("Duration in <Storyboard x:Name='AppearanceStoryboard' />", true, true));
          }
        }

        //-----

        try { sb = ctrl.FindResource("DisappearanceStoryboard") as Storyboard; }
        catch { sb = null; }

        if (sb == null)
        {
          absentElements.Add(new AbsentElementDesc("<Storyboard x:Name='DisappearanceStoryboard' />", false, true));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<Storyboard x:Name='DisappearanceStoryboard' />", true, true));

          Duration dur = sb.Duration;
          if (dur.HasTimeSpan == false)
          {
            absentElements.Add(new AbsentElementDesc("Duration in <Storyboard x:Name='DisappearanceStoryboard' />", false, true));
          }
          else
          {
            absentElements.Add(new AbsentElementDesc("Duration in <Storyboard x:Name='DisappearanceStoryboard' />", true, true));
          }
        }

        //-----

        try { sb = ctrl.FindResource("IdleStoryboard") as Storyboard; }
        catch { sb = null; }

        if (sb == null)
        {
          absentElements.Add(new AbsentElementDesc("<Storyboard x:Name='IdleStoryboard' />", false, true));
        }
        else
        {
          absentElements.Add(new AbsentElementDesc("<Storyboard x:Name='IdleStoryboard' />", true, true));

          if (sb.Duration.HasTimeSpan == false)
          {
            absentElements.Add(new AbsentElementDesc("Duration in <Storyboard x:Name='IdleStoryboard' />", false, true));
          }
          else
          {
            absentElements.Add(new AbsentElementDesc("Duration in <Storyboard x:Name='IdleStoryboard' />", true, true));
          }
        }

        //-----

        state = PluginState.Ok;

        // For example, if only teamLogo is absent the result is Warning, while an absent
        // mainCanvas returns Error at its entry, whatever follows it.
        foreach (AbsentElementDesc element in absentElements)
        {
          if ((element.Critical == true) && (element.Present == false))
          {
            state = PluginState.Error;
            return;
          }
          else if (element.Present == false)
          {
            state = PluginState.Warning;
          }
        }
      }
    }

    /// <summary>
    /// Takes references to the named controls, any of which may be missing and stay null. It then
    /// requires the three storyboard resources with explicit Durations and throws
    /// NotSupportedException for the first one that fails. Durations are cached only after all
    /// three checks pass.
    /// </summary>
    protected override void LoadCtrlsInternal(UserControl ctrl)
    {
      if (ctrl == null) { throw new NotSupportedException(); }

      teamName = ctrl.FindName("teamName") as TextBlock;
      teamShortName = ctrl.FindName("teamShortName") as TextBlock;
      ban = ctrl.FindName("ban") as TextBlock;
      losses = ctrl.FindName("losses") as TextBlock;
      win = ctrl.FindName("win") as TextBlock;
      teamLogo = ctrl.FindName("teamLogo") as Image;

      // appearance storyboard

      try { appearanceSB = ctrl.FindResource("AppearanceStoryboard") as Storyboard; }
      catch { appearanceSB = null; }

      if (appearanceSB == null)
      {
        // error
        throw new NotSupportedException("There is no <Storyboard x:Name='AppearanceStoryboard' /> resource.");
      }

      // check duration
      Duration dur = appearanceSB.Duration;
      if (dur.HasTimeSpan == false) { throw new NotSupportedException("There is no 'Duration' attribute in <Storyboard x:Name='AppearanceStoryboard' />."); }

      // disappearance storyboard

      try { disappearanceSB = ctrl.FindResource("DisappearanceStoryboard") as Storyboard; }
      catch { disappearanceSB = null; }

      if (disappearanceSB == null)
      {
        // error
        throw new NotSupportedException("There is no <Storyboard x:Name='DisappearanceStoryboard' /> resource.");
      }

      // check duration
      dur = disappearanceSB.Duration;
      if (dur.HasTimeSpan == false) { throw new NotSupportedException("There is no 'Duration' attribute in <Storyboard x:Name='DisappearanceStoryboard' />."); }

      // idle storyboard

      try { idleSB = ctrl.FindResource("IdleStoryboard") as Storyboard; }
      catch { idleSB = null; }

      if (idleSB == null)
      {
        // error
        throw new NotSupportedException("There is no <Storyboard x:Name='IdleStoryboard' /> resource.");
      }

      // check duration
      dur = idleSB.Duration;
      if (dur.HasTimeSpan == false) { throw new NotSupportedException("There is no 'Duration' attribute in <Storyboard x:Name='IdleStoryboard' />."); }

      // Duration.TimeSpan throws when the Duration has no TimeSpan, a case the checks above have
      // already excluded.
      m_appearanceSbDuration = appearanceSB.Duration.TimeSpan;
      m_disappearanceSbDuration = disappearanceSB.Duration.TimeSpan;
      m_idleSbDuration = idleSB.Duration.TimeSpan;
    }

    /// <summary>
    /// Clears the name, short name and logo references and all three storyboards. TeamName and
    /// TeamShortName then read empty, their setters and setTeamLogo return early, and this holds
    /// until the next load.
    /// </summary>
    protected override void ResetCtrlsInternal()
    {
      teamName = null;
      teamShortName = null;
      teamLogo = null;

      appearanceSB = null;
      disappearanceSB = null;
      idleSB = null;
    }
  }
}
