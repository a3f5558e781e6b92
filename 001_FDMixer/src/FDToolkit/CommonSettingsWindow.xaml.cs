/*
 * Edits shared playback and button-display options in a window that is hidden rather than closed,
 * so the same instance is shown again. Each time it becomes visible, its controls are loaded from
 * the main window's playback and button collection and from its own public fields. OK copies the
 * controls back, while Cancel, Escape and the close button hide the window and run temp.Restore.
 * The transition-shot count is typed as digits or stepped with a scroll bar, and stepping stays
 * between 1 and 99. The tooltip checkbox enables or disables the five per-field display
 * checkboxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Common.Win32;
using System.Windows.Threading;
using System.Reflection;

using EvveVex;
using Toolkit_API;

namespace FDToolkit {
    public partial class CommonSettingsWindow : Window {
        /// <summary>
        /// Holds property snapshots taken through clTempValues; Restore writes them back when the
        /// dialog is cancelled or closed.
        /// </summary>
        private clTempValues temp=new clTempValues();
        public MainWindow w_Main;
        public bool ShowTooltips, AutoGenerateTooltips;
        public bool AutoSave = false;
        public bool DblClickToPlay=false;
        public bool AutoPlayPreview;

        /// <summary>
        /// Records object, property and value triples by reflection so that arbitrary properties
        /// can be rolled back later. AddObjectToSave reads the current value through the property's
        /// public getter at the moment of the call. Restore sets each recorded value back through
        /// the public setter, in the order the snapshots were added.
        /// </summary>
        public class clTempValues {
            public void Init() {
                // Drops all snapshots, so a following Restore changes nothing until new ones are
                // added.
                Objects.Clear();
            }
            public void AddObjectToSave(object Obj, string PropertyName) {
                stObjectValue s=new stObjectValue();
                s.Obj = Obj;
                s.pi = Obj.GetType().GetProperty(PropertyName);
                s.Value = s.pi.GetGetMethod().Invoke(Obj, null);
                Objects.Add(s);
            }
            public void Restore() {
                foreach (stObjectValue ov in Objects) {
                    ov.pi.GetSetMethod().Invoke(ov.Obj,new object[]{ov.Value});
                }
            }
            List<stObjectValue> Objects = new List<stObjectValue>();
            private class stObjectValue {
                public object Obj = null;
                public PropertyInfo pi;
                public object Value;
            }
        }
        public CommonSettingsWindow() {
            this.InitializeComponent();
            new WPFTranslation(this);
        }

        // PREVIEW INPUT HANDLER
        private void tb_DelayShots_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only unshifted top-row digit keys pass; numpad digits and letters are blocked, and the next
            // line re-allows editing and navigation keys.
            if (e.Key<Key.D0 || e.Key>Key.D9 || (Keyboard.Modifiers & ModifierKeys.Shift) != 0) e.Handled = true;
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Escape) e.Handled = false;
        }
        private void tb_DelayShots_LostFocus(object sender, RoutedEventArgs e) {
            TextBox tb = sender as TextBox;
            // An empty or zero count becomes 1, the same floor the scroll handler keeps when
            // stepping down.
            if (tb.Text == "" || tb.Text == "0") tb.Text = "1";
        }
        private void sb_DelayShots_Scroll(object sender, ScrollEventArgs e) {
            TextBox tb = this.tb_DelayShots;
            (sender as ScrollBar).Value = 1;
            int val;
            // SmallIncrement steps the count down and every other scroll type steps it up. A
            // decrement from 1 and an increment from 99 are both ignored, which keeps stepping
            // within 1..99.
            if (e.ScrollEventType == ScrollEventType.SmallIncrement) {
                val = Convert.ToInt32(tb.Text) - 1;
                if (val > 0) tb.Text = val.ToString();
            }
            else {
                val = Convert.ToInt32(tb.Text) + 1;
                if (val < 100) tb.Text = val.ToString();
            }
        }

        private void b_OK_Click(object sender, RoutedEventArgs e) {
            w_Main.Playback.TransitionShots = Convert.ToInt32(this.tb_DelayShots.Text);
            ShowTooltips = cb_ShowTooltips.IsChecked.Value;
            AutoSave = cb_AutoSave.IsChecked.Value;
            DblClickToPlay = cb_DblClickToPlay.IsChecked.Value;
            AutoPlayPreview = cb_AutoPlayPreview.IsChecked.Value;

            // Builds the flag set from the five checkboxes; for example, only Name and Hotkey
            // checked gives Name | Hotkey, and none checked leaves None.
            ShowFlags ButtonsShowFlags = ShowFlags.None;
            if (cb_ShowDescr.IsChecked.Value) ButtonsShowFlags |= ShowFlags.Description;
            if (cb_ShowName.IsChecked.Value) ButtonsShowFlags |= ShowFlags.Name;
            if (cb_ShowHotkey.IsChecked.Value) ButtonsShowFlags |= ShowFlags.Hotkey;
            if (cb_ShowSource.IsChecked.Value) ButtonsShowFlags |= ShowFlags.Source;
            if (cb_ShowGPI.IsChecked.Value) ButtonsShowFlags |= ShowFlags.GPI;
            // The flags and the tooltip switch go to the static MainWindow.w_Main, while the delay
            // went through the w_Main field set by the caller.
            MainWindow.w_Main.ButtonsCollection.ButtonsShowFlags = ButtonsShowFlags;
            MainWindow.w_Main.ButtonsCollection.ShowTooltips = cb_ShowTooltips.IsChecked.Value;
            this.Hide();
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e) {
            // Only properties recorded in temp are rolled back; control values need no undo,
            // because the next show reloads them from the current settings.
            temp.Restore();
            this.Hide();
        }

        private void Window_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e) {
            if (!this.IsVisible) return;
            Common.WindowStyle.SetNoMinMaxButton(this);
            // Every show reloads the controls from the current settings, which discards edits left
            // over from a cancelled visit.
            tb_DelayShots.Text = w_Main.Playback.TransitionShots.ToString();
            cb_AutoSave.IsChecked = AutoSave;
            cb_AutoPlayPreview.IsChecked = AutoPlayPreview;
            cb_DblClickToPlay.IsChecked = DblClickToPlay;
            cb_ShowTooltips.IsChecked = w_Main.ButtonsCollection.ShowTooltips;
            var flags = w_Main.ButtonsCollection.ButtonsShowFlags;
            cb_ShowDescr.IsChecked = (flags & ShowFlags.Description) != ShowFlags.None;
            cb_ShowName.IsChecked = (flags & ShowFlags.Name) != ShowFlags.None;
            cb_ShowHotkey.IsChecked = (flags & ShowFlags.Hotkey) != ShowFlags.None;
            cb_ShowSource.IsChecked = (flags & ShowFlags.Source) != ShowFlags.None;
            cb_ShowGPI.IsChecked = (flags & ShowFlags.GPI) != ShowFlags.None;
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e) {
            this.Hide();
            temp.Restore();
            // Cancelling the close keeps the window object alive so it can be shown again; it is
            // hidden and rolled back just as on Cancel.
            e.Cancel = true;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) b_Cancel_Click(null, null);
        }

        private void cb_ShowTooltips_Checked(object sender, RoutedEventArgs e) {
            // Checked can fire while InitializeComponent is still building the window, before
            // cb_ShowDescr is assigned, so the handler does nothing until the controls exist.
            if (cb_ShowDescr==null) return;
            cb_ShowGPI.IsEnabled = cb_ShowHotkey.IsEnabled = cb_ShowName.IsEnabled = cb_ShowSource.IsEnabled = cb_ShowDescr.IsEnabled = cb_ShowTooltips.IsChecked.Value;
        }

        private void GroupBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Clicking anywhere in the group box flips the tooltip checkbox.
            cb_ShowTooltips.IsChecked = !cb_ShowTooltips.IsChecked.Value;
        }
    }
}
