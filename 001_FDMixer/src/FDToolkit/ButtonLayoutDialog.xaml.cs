/*
 * Holds the button-layout dialog, a raw pixel-buffer view, a device-selection window that hides
 * instead of closing, and a poller that turns hardware GPI input signals into button clicks. The
 * layout dialog edits the chain count, buttons per chain, the hide-disabled flag, and the Take
 * button's hot key and GPI signal. It borrows its hot-key and GPI-combo handlers from the main
 * window's button dialog. Edits stay in temporary copies until OK writes them back, then calls
 * RescanButtonsGPIs so that only signals bound to buttons stay open. The poller's timer checks
 * those open signals every 50 ms and clicks the matching button when an input goes up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using System.Windows.Markup;
using System.ComponentModel;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
using EvveVex;
using SLGPISERVERDLib;

namespace FDToolkit
{
    /// <summary>
    /// Логика взаимодействия для ButtonLayoutDialog.xaml
    /// </summary>
    public partial class ButtonLayoutDialog : Window
    {
        /// <summary>
        /// Main window whose layout fields, Take button and GPI library this dialog reads and
        /// writes; it must be set before the dialog is shown, or the visibility handler does
        /// nothing.
        /// </summary>
        public MainWindow w_Main;
        int PrevBPerChain;
        int PrevBChainCount;
        /// <summary>
        /// Hide-disabled flag captured when the dialog is shown, so Escape, Cancel or closing the
        /// window can put it back.
        /// </summary>
        bool PrevHideDisabled;
        
        public ButtonLayoutDialog()
        {          
            InitializeComponent();
            new WPFTranslation(this);

            // Hide window on start up
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Lets only digits into the count boxes: top-row digits without Shift, numpad digits, plus
        /// Back, Delete, Tab, Return and Escape. The second check runs last, so it re-allows those
        /// keys after the first check has blocked them; arrow keys and letters stay blocked.
        /// </summary>
        private void b_BChainCount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                e.Handled = false;
            else
                e.Handled = true;

            if ((e.Key == Key.Back) ||
                (e.Key == Key.Delete) ||
                (e.Key == Key.Tab) ||
                (e.Key == Key.Return) ||
                (e.Key == Key.Escape))
                e.Handled = false;
        }
        
        private void Page_KeyDown_1(object sender, KeyEventArgs e)
        {
            // Escape
            if (e.Key == Key.Escape)
            {
                // Escape behaves like Cancel: only the hide-disabled flag is restored, because the
                // layout numbers are written only by OK.
                w_Main.HideDisabledButtons = PrevHideDisabled;
                this.Hide();
            }
        }

        private void b_ButtonLayoutDialog_OK_Click(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 throws on an empty or non-numeric text, so these boxes rely on the
            // key filter and the lost-focus rule to hold digits.
            w_Main.m_ButtonsChainsCount = Convert.ToInt32(tb_ChainCount.Text);
            w_Main.m_ButtonsPerChain = Convert.ToInt32(tb_ButtonsPerChain.Text);

            //  Disable buttons if layout is HideDisableButtons state was 
            //  changed

            if (w_Main.HideDisabledButtons != PrevHideDisabled)
                foreach (clButtonProperty bp in w_Main.ButtonsCollection.ButtonProperties)
                {
                    // Entries with no button on the panel are skipped.
                    if (bp.AffectedButton == null)
                        continue;

                    if (bp.AffectedButton.IsVisible && !bp.ButtonEnabled)
                        bp.ButtonEnabled = false;
                }

            //  Save temporary button hot key as property of Take-button
            
            if (w_Main.w_ButtonDialog.HotKey.HotKeys.Count == 0)
                w_Main.w_ButtonDialog.HotKey.ModKeys = ModifierKeys.None;
            // With no keys left, the modifiers were cleared just above, so a bare modifier is not
            // stored as the Take button's hot key.
            w_Main.bp_b_Take.HotKey.CopyFrom(w_Main.w_ButtonDialog.HotKey);

            // Save temporary Take-button GPI-signal as property of Take-button
            if (cb_GPIEvents.SelectedItem != null)
                if (cb_GPIEvents.SelectedItem is ComboBoxItem)
                    w_Main.bp_b_Take.GPIObjName =
                        (cb_GPIEvents.SelectedItem as ComboBoxItem).Content as string;
                else
                    w_Main.bp_b_Take.GPIObjName = "";

            // Must run after the Take button's GPI name is set, so that the rescan opens its
            // signal and closes any signal no longer bound to a button.
            w_Main.GPILibrary.RescanButtonsGPIs();
            this.Hide();

            // Redraw last, after the new chain numbers are stored.
            w_Main.DrawButtonPanel(null, null);
        }

        private void b_ButtonLayoutDialog_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Guarded because closing the window can call this before w_Main has been assigned.
            if (w_Main != null)
                w_Main.HideDisabledButtons = PrevHideDisabled;

            this.Hide();
        }

        /// <summary>
        /// Shared by both spin scroll bars; sender picks the text box. SmallIncrement lowers the
        /// number and any other scroll type raises it, keeping it between 1 and 99: with text "1" a
        /// decrement gives 0 and is ignored, with "99" an increment gives 100 and is ignored. The
        /// bar's value is reset every time, so the number lives only in the text box.
        /// </summary>
        private void sb_ButtonsPerChain_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            TextBox tb;

            if (sender == sb_ButtonsPerChain)
                tb = tb_ButtonsPerChain;
            else
                tb = tb_ChainCount;

            (sender as System.Windows.Controls.Primitives.ScrollBar).Value = 1;

            int val;

            if (e.ScrollEventType == System.Windows.Controls.Primitives.ScrollEventType.SmallIncrement)
            {
                val = Convert.ToInt32(tb.Text) - 1;

                if (val > 0)
                    tb.Text = val.ToString();
            }
            else
            {
                val = Convert.ToInt32(tb.Text) + 1;

                if (val < 100)
                    tb.Text = val.ToString();
            }
     
        }

        /// <summary>
        /// Applied when a count box loses focus: empty or "0" becomes "1", and anything above 20
        /// becomes 20, so a 35 reached with the scroll bar is cut back to 20 here.
        /// </summary>
        private void tb_ButtonsPerChain_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb.Text == "" || tb.Text == "0")
                tb.Text = "1";

            if (Convert.ToInt32(tb.Text) > 20)
                tb.Text = "20";
        }

        private void wbd_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both show and hide; nothing is set up when the dialog is hidden or has no
            // main window.
            if (!this.IsVisible || w_Main == null)
                return;

            // Set button style for TitleBar Minimize and Maximize buttons
            Common.WindowStyle.SetNoMinMaxButton(this);
            // Each handler is removed before it is added, so showing the dialog many times never
            // attaches the same handler twice.
            tb_Hotkey.PreviewKeyDown -= new KeyEventHandler(w_Main.w_ButtonDialog.tb_Hotkey_PreviewKeyDown_1);
            tb_Hotkey.PreviewKeyDown += new KeyEventHandler(w_Main.w_ButtonDialog.tb_Hotkey_PreviewKeyDown_1);

            // Temporary button hot key
            w_Main.w_ButtonDialog.HotKey = new clHotKey(w_Main.bp_b_Take.HotKey);
            // Points the shared button-dialog handlers at the Take button while this dialog uses
            // them.
            w_Main.w_ButtonDialog.bprop = w_Main.bp_b_Take;

            tb_Hotkey.GotFocus -= new RoutedEventHandler(w_Main.w_ButtonDialog.tb_Hotkey_GotFocus);
            tb_Hotkey.GotFocus += new RoutedEventHandler(w_Main.w_ButtonDialog.tb_Hotkey_GotFocus);
            tb_Hotkey.LostFocus -= new RoutedEventHandler(w_Main.w_ButtonDialog.tb_Hotkey_LostFocus);
            tb_Hotkey.LostFocus += new RoutedEventHandler(w_Main.w_ButtonDialog.tb_Hotkey_LostFocus);

            cb_GPIEvents.SelectionChanged -= new SelectionChangedEventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_SelectionChanged);
            cb_GPIEvents.SelectionChanged += new SelectionChangedEventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_SelectionChanged);
            cb_GPIEvents.KeyDown -= new KeyEventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_KeyDown);
            cb_GPIEvents.KeyDown += new KeyEventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_KeyDown);
            cb_GPIEvents.MouseDown -= new MouseButtonEventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_MouseDown);
            cb_GPIEvents.MouseDown += new MouseButtonEventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_MouseDown);
            cb_GPIEvents.DropDownClosed -= new EventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_DropDownClosed);
            cb_GPIEvents.DropDownClosed += new EventHandler(w_Main.w_ButtonDialog.wbd_cb_GPIEvents_DropDownClosed);
                
            if ((bool)e.NewValue)
            {
                tb_ButtonsPerChain.Text = w_Main.m_ButtonsPerChain.ToString();
                tb_ChainCount.Text = w_Main.m_ButtonsChainsCount.ToString();
                PrevBPerChain = w_Main.m_ButtonsPerChain;
                PrevBChainCount = w_Main.m_ButtonsChainsCount;
                PrevHideDisabled = w_Main.HideDisabledButtons;
                // Selection reactions stay off while the combo box is filled below, so filling it
                // does not count as a user choice.
                w_Main.w_ButtonDialog.AllowSelectReaction = false;
                
                if (w_Main.bp_b_Take.HotKey.Count != 0)
                {
                    tb_Hotkey.Foreground = Brushes.Black;
                    tb_Hotkey.Text =
                        w_Main.bp_b_Take.HotKey.sKeys;
                }
                w_Main.w_ButtonDialog.FillGPIComboBox(cb_GPIEvents);

                var dispatcher = System.Windows.Application.Current.Dispatcher;
                // Queued on the dispatcher, so it runs after the pending work from the fill has
                // been processed; only then are duplicate checks made and selection reactions
                // switched back on.
                dispatcher.BeginInvoke( (Action) (() =>
                {
                    MainWindow.Trace(MainWindow.DbgType.Invoke, "w_ButtonDialog.wbd_IsVisibleChanged_1", 2);

                    // Checks the hot key for repeats first; the GPI combo is checked only when
                    // that first check returns false.
                    if (!w_Main.w_ButtonDialog.TestRepeatsOfControl(tb_Hotkey))
                        w_Main.w_ButtonDialog.TestRepeatsOfControl(cb_GPIEvents);

                    w_Main.w_ButtonDialog.AllowSelectReaction = true;
                })
                );
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and turned into Cancel, so the same window instance can be
            // shown again.
            e.Cancel = true;
            b_ButtonLayoutDialog_Cancel_Click(null, null);
        }
    }

    public class Pixels
    {
        // Statics

        static IntPtr Add(IntPtr ptr, int add) { return new IntPtr(ptr.ToInt64() + add); }

        /// <summary>
        /// Clamps v to the range 0 to max; a negative v gives 0.
        /// </summary>
        static int Bnd(int v, int max) { return Math.Max(0, Math.Min(max, v)); }

        /// <summary>
        /// Bits per pixel, indexed by the Format enum's position, so this table and the enum order
        /// must change together.
        /// </summary>
        static int[] pBits = new int[] { 32, 32, 24, 32, 16, 16, 12, 12, 16, 16, 12, 12 };

        public enum Format
        {
            ARGB32, RGB32, RGB24, AYUV,
            /// <summary>
            /// The first six members are packed formats; from NV12 on, the formats are planar and
            /// only their luma stride is computed.
            /// </summary>
            YUY2, UYVY, NV12, YV12, IMC1, IMC3, IMC2, IMC4
        }

        // End of statics

        // Members

        public IntPtr Ptr;
        public int W, H, Stride;

        // End of members

        // Procs

        public Pixels(IntPtr ptr, int w, int h, int stride)
        {
            this.Ptr = ptr;
            this.W = w;
            this.H = h;
            this.Stride = stride;
        }

        /// <summary>
        /// Assumes 4 bytes per pixel: a width of 640 gives a stride of 2560.
        /// </summary>
        public Pixels(IntPtr ptr, int w, int h)
            : this(ptr, w, h, w * 4)
        { }

        public Pixels(IntPtr ptr, int w, int h, Format format)
        {
            this.Ptr = ptr;
            this.W = w;
            this.H = h;
            // The stride comes from the format, not from the caller: a YUY2 width of 1920 gives
            // 3840 bytes.
            this.Stride = Pixels.CalcStride(W, format);
        }

        public IntPtr RowPtr(int y) { return Add(Ptr, y * Stride); }
        /// <summary>
        /// Always steps 4 bytes per pixel, whatever the buffer's format.
        /// </summary>
        public IntPtr PixelPtr(int x, int y) { return Add(Ptr, y * Stride + x*4); }

        /// <summary>
        /// Every other row, starting with row 0: half the height and double the stride. LowerField
        /// does the same starting one row down.
        /// </summary>
        public Pixels UpperField() { return new Pixels(Ptr, W, H/2, Stride*2); }
        public Pixels LowerField() { return new Pixels(Add(Ptr, Stride), W, H/2, Stride*2); }
        /// <summary>
        /// Starts at the last row and walks back with a negative stride, so RowPtr(0) returns the
        /// bottom row.
        /// </summary>
        public Pixels TopDown() { return new Pixels(Add(Ptr, Stride*(H-1)), W, H, -Stride); }

        public Pixels Rect(int x, int y, int w, int h)
        {
            // Clamps the origin and the size to the buffer: with W = 100, x = 90 and w = 20, the
            // width becomes 10; with x = -5, the origin becomes 0.
            x = Bnd(x, W); y = Bnd(y, H);
            w = Bnd(w, W-x); h = Bnd(h, H-y);
            return new Pixels(PixelPtr(x, y), w, h, Stride);
        }

        public Pixels LeftHalf () { return Rect(0,     0, W/2, H); }
        public Pixels RightHalf() { return Rect(W/2,   0, W/2, H); }
        public Pixels TopHalf   () { return Rect(0,     0, W,   H/2); }
        public Pixels BottomHalf() { return Rect(0, H/2, W,   H/2); }

        public static int PixelBits(Format format)
        {
            return pBits[(int)format];
        }

        public static int CalcStride(int w, Format format)
        {
            // Packed formats use w * bits / 8 (ARGB32 at width 1920 gives 7680). Planar formats
            // return w, the byte width of the 8-bit luma plane.
            return (int)format <= (int)Format.UYVY ?
                w * PixelBits(format) / 8 : w;
        }

        public static int CalcSize(int w, int h, Format format)
        {
            // Total bytes for the whole image: 1920 x 1080 in NV12 (12 bits) gives 3110400.
            return w * h * PixelBits(format) / 8;
        }
    }


    /// <summary>
    /// Interaction logic for SelectDeviceWindow.xaml
    /// </summary>
    public partial class SelectDeviceWindow : Window
    {
        public SelectDeviceWindow()
        {
            InitializeComponent();
            new EvveVex.WPFTranslation(this);
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than closed, like the close button below, so the window can be shown
            // again.
            Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }
    }

    public class SLGPILibrary
    {
        MainWindow w_Main;
        /// <summary>
        /// Poll timer, set to 50 ms here. The tick stops it when it fires a button; it is not
        /// started in this class.
        /// </summary>
        public DispatcherTimer dt_QueryGPIState = new DispatcherTimer();
        public List<clGPIObject> GPIObjects = new List<clGPIObject>();

        /// <summary>
        /// Static and shared by every clGPIObject, whose IsEnabled setter uses it to open signals
        /// by name.
        /// </summary>
        private static SLGPIMgr GPIMgr = new SLGPIMgr();

        public SLGPILibrary(MainWindow _w_Main)
        {
            w_Main = _w_Main;

            dt_QueryGPIState.Interval = TimeSpan.FromMilliseconds(50);
                dt_QueryGPIState.Tick += new EventHandler(dt_QueryGPIState_Tick);
        }

        void dt_QueryGPIState_Tick(object sender, EventArgs e)
        {
            // Collects inputs whose counters moved since the last poll and whose current state is
            // up, meaning they went up.
            List<clGPIObject> ActivatedGPIObjects = new List<clGPIObject>();
            clGPIObject Obj;

            // Which GPI-objects changed their state?
            foreach (clGPIObject gpio in GPIObjects)
            {
                Obj = gpio as clGPIObject;
                // IsStateChanged stores the new counters as it reads them, so each change is
                // reported once; it is read exactly once per object per tick.
                if (Obj.IsStateChanged)
                    if (Obj.CurrentStateUp == 1)
                        ActivatedGPIObjects.Add(Obj);
            }

            // For each button, change which state of GPI-objects it 
            //   associated with
            List<clButtonProperty> cbpSum = new List<clButtonProperty>(w_Main.ButtonsCollection.ButtonProperties);
            // The Take button is added to a copy of the list, so the panel's own collection is not
            // changed.
            cbpSum.Add(w_Main.bp_b_Take);
            foreach (clButtonProperty bprop in cbpSum)
            {
                if (bprop.GPIObjName == "")
                    continue;
                
                // Buttons on the panel are skipped when they are disabled or hidden. The Take
                // entry has no button and is always checked.
                if (bprop.AffectedButton != null)
                {
                    // If affected button is not active
                    if (!bprop.ButtonEnabled || !bprop.AffectedButton.IsVisible)
                        continue;
                }
                
                foreach (clGPIObject act_gpio in ActivatedGPIObjects)
                {
                    Obj = act_gpio as clGPIObject;
                    if (Obj.Name == bprop.GPIObjName)
                    {
                        // Stops polling before the click; the loops still run to the end, so other
                        // matches in the same tick also fire.
                        dt_QueryGPIState.Stop();

                        if (bprop.AffectedButton != null)
                        {
                            // Panel buttons are pressed through button_Click after EnterPressed is
                            // set; the Take entry goes to b_Take_Click instead.
                            w_Main.EnterPressed.Set();
                            w_Main.button_Click(bprop.AffectedButton, null);
                        }
                        else
                            w_Main.b_Take_Click(null, null);
                    }
                }
            }
        }

        public void RescanButtonsGPIs()
        {
            List<clGPIObject> ButtonsGPIs = new List<clGPIObject>();
            // Temporary Take button GPI-signal property is included 
            // to collection now
            List<clButtonProperty> cbpSum = new List<clButtonProperty>(w_Main.ButtonsCollection.ButtonProperties);
            cbpSum.Add(w_Main.bp_b_Take);

            foreach (clButtonProperty bprop in cbpSum)
            {
                if (bprop.GPIObjName == "")
                    continue;

                // Names are matched exactly against the objects found by InitGPIObjects; an
                // unknown name is traced and skipped.
                clGPIObject Obj = 
                    GetGPIObjectByName(bprop.GPIObjName);

                if (Obj == null)
                { 
                    MainWindow.Trace(MainWindow.DbgType.AppOperation, "RescanButtonsGPIs: can't find GPI signal", 2, bprop.GPIObjName, bprop.Name);
                    continue;
                }

                // Enabling opens the signal only once; an object that is already enabled keeps its
                // open GPI and counters.
                Obj.IsEnabled = true;
                ButtonsGPIs.Add(Obj);
            }

            // Disable all GPIs unused.
            foreach (clGPIObject gpio in GPIObjects)
            {
                clGPIObject Obj = gpio as clGPIObject;
                if (Obj.IsEnabled)
                    if (ButtonsGPIs.IndexOf(Obj) == -1)
                        Obj.IsEnabled = false;
            }
        }

        private clGPIObject GetGPIObjectByName(string Name)
        {
            foreach (clGPIObject ob in GPIObjects)
                if (ob.Name == Name)
                    return ob;

            return null;
        }

        public void InitGPIObjects()
        {
            int GPICount = 0;
            GPIObjects.Clear();

            try
            {
                // Both calls to GetCountOfGPIs fill GPICount, but the loop below stops on its own,
                // without using it.
                GPIMgr.GetCountOfGPIs(ref GPICount);

                int n = 0,
                    p;
                clGPIObject Obj;

                while (true)
                {
                    p = n;
                    Obj = new clGPIObject();
                    GPIMgr.GetCountOfGPIs(ref GPICount);
                    // Fills the name and type and advances n. The walk ends when n stays the same,
                    // and only inputs are kept.
                    GPIMgr.GetNextValidGPIInfo(ref n, ref Obj.Name, ref Obj.Type);

                    if (n == p)
                        break;
                        
                    if (Obj.Type != CGPITypes.CGT_INPUT)
                        continue;

                    // The input's index is taken as one less than the advanced n.
                    Obj.Index = n - 1;                        

                    GPIObjects.Add(Obj);                       
                }
            }
            catch (Exception)
            { }
        }

        public void CloseGPIObjects()
        {
            foreach(clGPIObject Obj in GPIObjects)
                Obj.GPI = null;

            // After this, enabling any object throws inside the IsEnabled setter; the setter
            // catches it, so the object stays disabled.
            GPIMgr = null;
        }

        public class clGPIObject
        {
            public int Index;
            public string Name;
            public CGPITypes Type = CGPITypes.CGT_UNKNOWN;

            bool _IsEnabled = false;
            public bool IsEnabled
            { get { return _IsEnabled; }
                set {
                        object Obj = null;

                        if (value == true)
                        {
                            // Enabling an object that is already enabled returns early, so no
                            // second GPI is created.
                            if (_IsEnabled) return;

                            try
                            {
                                GPIMgr.CreateGPIByName(Name, ref Obj);
                                GPI = Obj as SLGPI;
                                // Reads the counters right after opening, so the first
                                // IsStateChanged compares against the current counts instead of
                                // zero.
                                GetStats();
                            }
                            catch (Exception)
                            {
                                // If creation fails, the object stays disabled and GPI keeps
                                // whatever it held before.
                                _IsEnabled = false;
                                return;
                            }
                        }
                        else
                            GPI = null;

                        _IsEnabled = value;
                      }
            }

            public SLGPI GPI = null;
            public int CountUp;
            public int CountDown;
            public int CurrentStateUp;

            public void GetStats()
            {
                if (GPI == null) return;
                GPI.GetStats
                (ref CountUp, ref CountDown, ref CurrentStateUp);
            }

            public bool IsStateChanged
            {
                get
                {
                    int _CountUp = 0;
                    int _CountDown = 0;

                    if (GPI == null) 
                        return false;

                    // CurrentStateUp is updated in place, but the counters go into locals so they
                    // can be compared with the stored ones.
                    GPI.GetStats(ref _CountUp, ref _CountDown, ref CurrentStateUp);
                    bool result = false;                    

                    // Reports a change when either counter moved: a stored CountUp of 3 read back
                    // as 4 gives true, then 4 is stored and the next poll gives false.
                    if (_CountUp != CountUp || _CountDown != CountDown) 
                        result = true;

                    CountUp = _CountUp;
                    CountDown = _CountDown;

                    return result;
                }
            }
        }   
    }
}
