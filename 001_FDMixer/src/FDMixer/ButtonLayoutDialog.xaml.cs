/*
 * Edits the main window's button layout: the number of chains, the buttons per chain and whether
 * disabled buttons are hidden, plus the hotkey and GPI event of the take button. When the window
 * is shown it fills its controls from w_Main, remembers the hide setting and borrows the hotkey
 * and GPI handlers of w_Main.w_ButtonDialog. It then queues a collision check through the
 * dispatcher. OK writes everything back, rescans GPIs, hides the window and redraws the button
 * panel. Escape, Cancel and the close button only restore the hide setting and hide, so the same
 * instance is reused.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MivaRia;
using System;
using EvveVex;
using Common;
using System.Windows.Threading;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace FDMixer
{
    /// <summary>
    /// Interaction logic for ButtonLayoutDialog.xaml
    /// </summary>
    public partial class ButtonLayoutDialog : Window
    {
        /// <summary>
        /// Main window whose layout fields, take-button properties and button dialog this window
        /// reads and writes; it is assigned from outside, and OK and Escape use it without checking
        /// for null.
        /// </summary>
        public MainWindow w_Main;

        public ButtonLayoutDialog() {
            InitializeComponent();
            new WPFTranslation(this);
            // The window starts hidden and is only ever shown and hidden, never closed, so its
            // fields and handler wiring persist between uses.
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Blocks every key except unshifted top-row digits and numpad digits, then lets editing
        /// and navigation keys through again.
        /// </summary>
        private void b_BChainCount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else
                e.Handled = true;

            // This second check runs after the digit test has marked these keys handled, so its
            // place after that test is what re-allows them.
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab ||
                e.Key == Key.Return || e.Key == Key.Escape)
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Clamps the count into 1..20 when focus leaves: empty text or "0" becomes "1", and "35"
        /// becomes "20".
        /// </summary>
        private void tb_ButtonsPerChain_LostFocus(object sender, RoutedEventArgs e)
        {
            var t = sender as TextBox;
            if (t.Text == "" || t.Text == "0")
            {
                t.Text = "1";
            }
            if (Convert.ToInt32(t.Text) > 20)
            {
                t.Text = "20";
            }
        }

        private int PrevBPerChain;
        private int PrevBChainCount;
        /// <summary>
        /// Taken when the window is shown; Cancel and Escape restore it because the checkbox
        /// changes HideDisabledButtons immediately.
        /// </summary>
        private bool PrevHideDisabled;

        /// <summary>
        /// Escape behaves like Cancel: it undoes the live hide-disabled change and hides the
        /// window.
        /// </summary>
        private void Page_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                w_Main.HideDisabledButtons = PrevHideDisabled;
                Hide();
            }
        }

        private void b_ButtonLayoutDialog_OK_Click(object sender, RoutedEventArgs e)
        {
            // Both counts are copied straight from the text boxes, whose values the key filter,
            // the LostFocus clamp and the scroll handler keep numeric.
            w_Main.m_ButtonsChainsCount = Convert.ToInt32(tb_ChainCount.Text);
            w_Main.m_ButtonsPerChain = Convert.ToInt32(tb_ButtonsPerChain.Text);

            // Only when the hide setting changed, each visible button with ButtonEnabled false has
            // that value assigned again, so its setter runs under the new setting.
            if (w_Main.HideDisabledButtons != PrevHideDisabled)
            {
                foreach (var prop in w_Main.ButtonsCollection.ButtonProperties)
                {
                    if (prop.AffectedButton != null && prop.AffectedButton.IsVisible && !prop.ButtonEnabled)
                        prop.ButtonEnabled = false;
                }
            }

            // A hotkey with no keys has its modifiers cleared as well before it is copied into the
            // take button.
            if (w_Main.w_ButtonDialog.HotKey.HotKeys.Count == 0)
                w_Main.w_ButtonDialog.HotKey.ModKeys = ModifierKeys.None;
            w_Main.bp_b_Take.HotKey.CopyFrom(w_Main.w_ButtonDialog.HotKey);

            // A ComboBoxItem supplies its text as the GPI name, any other selected item clears the
            // name, and no selection leaves it unchanged.
            if (cb_GPIEvents.SelectedItem != null)
            {
                if (cb_GPIEvents.SelectedItem is ComboBoxItem)
                    w_Main.bp_b_Take.GPIObjName = (cb_GPIEvents.SelectedItem as ComboBoxItem).Content as string;
                else
                    w_Main.bp_b_Take.GPIObjName = "";
            }
            // Rescanned after the take button's GPI name may have changed, so the library works
            // from the new assignment.
            w_Main.GPILibrary.RescanButtonsGPIs();

            // The dialog is hidden first, then the panel is redrawn by calling DrawButtonPanel
            // with a null sender and null arguments.
            Hide();

            //Applying changes
            w_Main.DrawButtonPanel(null, null);
        }

        /// <summary>
        /// Applied at once rather than on OK, which is why Cancel and Escape must restore
        /// PrevHideDisabled.
        /// </summary>
        private void cb_HideDisabledButtons_Click(object sender, RoutedEventArgs e)
        {
            w_Main.HideDisabledButtons = cb_HideDisabledButtons.IsChecked == true;
        }

        private void b_ButtonLayoutDialog_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Checked here because Window_Closing also routes through this handler with null
            // arguments.
            if (w_Main != null)
                w_Main.HideDisabledButtons = PrevHideDisabled;
            Hide();
        }

        /// <summary>
        /// Serves both scroll bars; the sender picks the text box. The bar is reset to 1 on every
        /// event so it never sits at an end and can keep firing either way. The result stays within
        /// 1..99: "1" stepping down gives 0 and is ignored, and "99" stepping up gives 100 and is
        /// ignored.
        /// </summary>
        private void sb_ButtonsPerChain_Scroll(object sender, ScrollEventArgs e)
        {
            TextBox t;

            if (sender == sb_ButtonsPerChain)
                t = tb_ButtonsPerChain;
            else
                t = tb_ChainCount;

            (sender as ScrollBar).Value = 1;
            // SmallIncrement lowers the number; every other scroll type raises it.
            if (e.ScrollEventType == ScrollEventType.SmallIncrement)
            {
                var Val = Convert.ToInt32(t.Text) - 1;
                if (Val > 0)
                {
                    t.Text = Val.ToString();
                }
            }
            else
            {
                var Val = Convert.ToInt32(t.Text) + 1;
                if (Val < 100)
                {
                    t.Text = Val.ToString();
                }
            }
        }

        /// <summary>
        /// Fires on both show and hide; the work is done only when the window becomes visible and a
        /// main window is set.
        /// </summary>
        private void wbd_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            //We need some delay to wait until all Window controls are initialized
            Action ActDeffered = null;

            if (!IsVisible || w_Main == null)
                return;

            Common.WindowStyle.SetNoMinMaxButton(this);

            // Each handler is removed before it is added, so repeated showings leave exactly one
            // subscription rather than stacking duplicates.
            tb_Hotkey.PreviewKeyDown -= w_Main.w_ButtonDialog.tb_Hotkey_PreviewKeyDown_1;
            tb_Hotkey.PreviewKeyDown += w_Main.w_ButtonDialog.tb_Hotkey_PreviewKeyDown_1;
            // The text box edits a new clHotKey built from the take button's hotkey, and bprop
            // points the shared handlers at the take button; OK copies the edited hotkey back with
            // CopyFrom.
            w_Main.w_ButtonDialog.HotKey = new clHotKey(w_Main.bp_b_Take.HotKey);
            w_Main.w_ButtonDialog.bprop = w_Main.bp_b_Take;

            tb_Hotkey.GotFocus -= w_Main.w_ButtonDialog.tb_Hotkey_GotFocus;
            tb_Hotkey.GotFocus += w_Main.w_ButtonDialog.tb_Hotkey_GotFocus;
            tb_Hotkey.LostFocus -= w_Main.w_ButtonDialog.tb_Hotkey_LostFocus;
            tb_Hotkey.LostFocus += w_Main.w_ButtonDialog.tb_Hotkey_LostFocus;

            //GPI part
            cb_GPIEvents.SelectionChanged -= w_Main.w_ButtonDialog.wbd_cb_GPIEvents_SelectionChanged;
            cb_GPIEvents.SelectionChanged += w_Main.w_ButtonDialog.wbd_cb_GPIEvents_SelectionChanged;
            cb_GPIEvents.KeyDown -= w_Main.w_ButtonDialog.wbd_cb_GPIEvents_KeyDown;
            cb_GPIEvents.KeyDown += w_Main.w_ButtonDialog.wbd_cb_GPIEvents_KeyDown;
            cb_GPIEvents.MouseDown -= w_Main.w_ButtonDialog.wbd_cb_GPIEvents_MouseDown;
            cb_GPIEvents.MouseDown += w_Main.w_ButtonDialog.wbd_cb_GPIEvents_MouseDown;
            cb_GPIEvents.DropDownClosed -= w_Main.w_ButtonDialog.wbd_cb_GPIEvents_DropDownClosed;
            cb_GPIEvents.DropDownClosed += w_Main.w_ButtonDialog.wbd_cb_GPIEvents_DropDownClosed;

            //Config
            if ((bool)e.NewValue)
            {
                // Controls are refilled from the main window on every showing, discarding any
                // edits left from an earlier cancelled session.
                tb_ButtonsPerChain.Text = w_Main.m_ButtonsPerChain.ToString();
                tb_ChainCount.Text = w_Main.m_ButtonsChainsCount.ToString();

                PrevBPerChain = w_Main.m_ButtonsPerChain;
                PrevBChainCount = w_Main.m_ButtonsChainsCount;
                PrevHideDisabled = w_Main.HideDisabledButtons;
                cb_HideDisabledButtons.IsChecked = PrevHideDisabled;

                // Stays false from here until the queued action runs, which covers FillGPIComboBox
                // and the collision tests.
                w_Main.w_ButtonDialog.AllowSelectReaction = false;
                // The text is written only when the hotkey has keys; otherwise the box keeps its
                // previous text and color.
                if (w_Main.bp_b_Take.HotKey.Count != 0)
                {
                    tb_Hotkey.Foreground = Brushes.Black;
                    tb_Hotkey.Text = w_Main.bp_b_Take.HotKey.sKeys;
                }

                w_Main.w_ButtonDialog.FillGPIComboBox(cb_GPIEvents);

                //Collide tests
                var d = Application.Current.Dispatcher;
                if (ActDeffered == null)
                {
                    ActDeffered = delegate
                    {
                        MainWindow.Trace(MainWindow.DbgT.Invoke, "w_ButtonDialog.wbd_IsVisibleChanged_1", 2);

                        // The combo box is tested only when the hotkey test returns false;
                        // AllowSelectReaction is switched back on whichever path is taken.
                        if (!w_Main.w_ButtonDialog.TestRepeatsOfControl(tb_Hotkey))
                            w_Main.w_ButtonDialog.TestRepeatsOfControl(cb_GPIEvents);
                        w_Main.w_ButtonDialog.AllowSelectReaction = true;
                    };
                }

                // BeginInvoke queues the action on the dispatcher instead of running it inside
                // this handler.
                d.BeginInvoke(ActDeffered);
            }
        }

        /// <summary>
        /// Cancelling the close keeps the instance alive for reuse; the close button is treated as
        /// Cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;

            //Emulate Cancel click to hide
            b_ButtonLayoutDialog_Cancel_Click(null, null);
        }
    }
}
