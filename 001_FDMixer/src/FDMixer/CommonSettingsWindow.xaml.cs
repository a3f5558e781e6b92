/*
 * Backs a reusable settings dialog for playback transition shots, tooltip visibility and which
 * button details to show. Each time the window becomes visible, its controls are loaded from the
 * main window and its own public flags. OK writes the control values back and hides the window.
 * Cancel, Escape and closing hide it and replay any property values saved in temp, so the same
 * instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Reflection;
using EvveVex;
using Common;

namespace FDMixer
{
    /// <summary>
    /// Interaction logic for CommonSettigsWindow.xaml
    /// </summary>
    public partial class CommonSettingsWindow : Window
    {
        public MainWindow w_Main;
        public bool ShowTooltips, AutoGenerateTooltips, AutoSave, DblClickToPlay, AutoPlayPreview;
        private clTempValues temp = new clTempValues();

        public CommonSettingsWindow()
        {
            InitializeComponent();

            new WPFTranslation(this);
        }

        private void tb_DelayShots_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the unshifted top-row digit keys get through; numpad digits are blocked as well.
            // The editing and navigation keys are re-allowed on the next line.
            if ((e.Key < Key.D0) || (e.Key > Key.D9) || (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                e.Handled = true;
            // These keys are let through even though the digit filter above marked them handled.
            if ((e.Key == Key.Back) || (e.Key == Key.Delete) || (e.Key == Key.Tab) || (e.Key == Key.Return) || (e.Key == Key.Escape))
                e.Handled = false;
        }

        private void tb_DelayShots_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;

            // Empty or zero text falls back to 1, keeping the field at a positive shot count.
            if (tb.Text == "" || tb.Text=="0")
                tb.Text = "1";
        }

        private void sb_DelayShots_Scroll(object sender, ScrollEventArgs e)
        {
            TextBox tb = tb_DelayShots;
            ScrollBar sb = (ScrollBar)sender;

            // Resetting the value keeps the scrollbar from moving, so only its arrows act, as a
            // spinner.
            sb.Value = 1;

            // SmallIncrement lowers the count, and every other scroll type raises it. The text
            // stays within 1..99: "1" minus one gives 0, which fails val > 0, and "99" plus one
            // gives 100, which fails val < 100.
            if (e.ScrollEventType == ScrollEventType.SmallIncrement)
            {
                int val = Convert.ToInt32(tb.Text) - 1;

                if (val > 0)
                    tb.Text = val.ToString();
            }
            else
            {
                int val = Convert.ToInt32(tb.Text) + 1;

                if (val < 100)
                    tb.Text = val.ToString();
            }
        }

        private void b_OK_Click(object sender, RoutedEventArgs e)
        {
            w_Main.Playback.TransitionShots = Convert.ToInt32(tb_DelayShots.Text);
            ShowTooltips = (bool)cb_ShowTooltips.IsChecked;
            AutoSave = (bool)cb_AutoSave.IsChecked;
            DblClickToPlay = (bool)cb_DblClickToPlay.IsChecked;
            AutoPlayPreview = (bool)cb_AutoPlayPreview.IsChecked;

            // Starts at None and ORs in one flag per checked box. For example, Name and Hotkey
            // checked gives Name | Hotkey.
            ShowFlags ButtonsShowFlags = ShowFlags.None;

            if (cb_ShowDescr.IsChecked == true)
                ButtonsShowFlags |= ShowFlags.Description;

            if (cb_ShowName.IsChecked == true)
                ButtonsShowFlags |= ShowFlags.Name;

            if (cb_ShowHotkey.IsChecked == true)
                ButtonsShowFlags |= ShowFlags.Hotkey;

            if (cb_ShowSource.IsChecked == true)
                ButtonsShowFlags |= ShowFlags.Source;

            if (cb_ShowGPI.IsChecked == true)
                ButtonsShowFlags |= ShowFlags.GPI;

            MainWindow.w_Main.ButtonsCollection.ButtonsShowFlags = ButtonsShowFlags;
            MainWindow.w_Main.ButtonsCollection.ShowTooltips = (bool)cb_ShowTooltips.IsChecked;            

            Hide();
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            temp.Restore();
            Hide();
        }

        private void Window_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler also fires when the window hides, so controls are only reloaded on show.
            if (!IsVisible)
                return;

            Common.WindowStyle.SetNoMinMaxButton(this);
            tb_DelayShots.Text = w_Main.Playback.TransitionShots.ToString();
            cb_AutoSave.IsChecked = AutoSave;
            cb_AutoPlayPreview.IsChecked = AutoPlayPreview;
            cb_DblClickToPlay.IsChecked = DblClickToPlay;
            cb_ShowTooltips.IsChecked = w_Main.ButtonsCollection.ShowTooltips;
            ShowFlags ButtonsShowFlags = w_Main.ButtonsCollection.ButtonsShowFlags;
            cb_ShowDescr.IsChecked = ((ButtonsShowFlags & ShowFlags.Description) != 0);
            cb_ShowName.IsChecked = ((ButtonsShowFlags & ShowFlags.Name) != 0);
            cb_ShowHotkey.IsChecked = ((ButtonsShowFlags & ShowFlags.Hotkey) != 0);
            cb_ShowSource.IsChecked = ((ButtonsShowFlags & ShowFlags.Source) != 0);
            cb_ShowGPI.IsChecked = ((ButtonsShowFlags & ShowFlags.GPI) != 0);
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive for reuse. Restore undoes whatever temp
        /// holds, as Cancel does.
        /// </summary>
        private void Window_Closing_1(object sender, CancelEventArgs e)
        {
            Hide();
            temp.Restore();
            e.Cancel = true;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                b_Cancel_Click(null, null);
        }

        private void cb_ShowTooltips_Checked(object sender, RoutedEventArgs e)
        {
            // This can fire while InitializeComponent is still building the window, before
            // cb_ShowDescr has been assigned.
            if (cb_ShowDescr is null) return;

            // The detail boxes are enabled only while tooltips are checked.
            cb_ShowDescr.IsEnabled = cb_ShowGPI.IsEnabled = cb_ShowHotkey.IsEnabled =
                cb_ShowName.IsEnabled = cb_ShowSource.IsEnabled = (bool)cb_ShowTooltips.IsChecked;
        }

        private void GroupBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the group box toggles the tooltip box. This goes through the same
            // check-state handling as a direct click.
            cb_ShowTooltips.IsChecked = !cb_ShowTooltips.IsChecked;
        }

        /// <summary>
        /// Snapshots property values by reflection so Restore can write them back later.
        /// AddObjectToSave must be called before the changes it should undo.
        /// </summary>
        public class clTempValues
        {
            private class stObjectValue
            {
                public object Obj;
                public PropertyInfo pi;
                public object Value;
            }

            public void Init()
            {
                // Drops all snapshots, so a later Restore writes nothing until new ones are added.
                Objects.Clear();
            }

            public void AddObjectToSave(object Obj, string PropertyName)
            {
                stObjectValue sObj = new stObjectValue();
                sObj.Obj = Obj;
                // GetProperty finds only public properties, and the value is read at call time.
                sObj.pi = Obj.GetType().GetProperty(PropertyName);
                sObj.Value = sObj.pi.GetGetMethod().Invoke(Obj, null);
                Objects.Add(sObj);
            }

            public void Restore()
            {
                foreach (stObjectValue objValue in Objects)
                {
                    // Writes the snapshot values in the order they were added. It leaves the list
                    // intact, so calling it again reapplies the same values.
                    objValue.pi.GetSetMethod().Invoke(objValue.Obj, new[] { objValue.Value });
                }
            }

            List<stObjectValue> Objects = new List<stObjectValue>();
        }        
    }
}
