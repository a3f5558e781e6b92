/*
 * Drives one dialog that either asks for a name (shared by the Collection and Rename modes) or for
 * a directory (FileList mode), and reports the user's choice through the OK_Pressed and
 * Cancel_Pressed events. The OK button, the Cancel button, the Escape key and closing the window
 * all go through HideAndRaiseEvents, which hides the window instead of closing it, so one instance
 * can be shown again and again. Set WinType before showing the window, because the visibility
 * handler reads it to choose which text box gets focus and whether to clear the fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System;
using EvveVex;
using MivaRia;
#pragma warning disable 1591, 618, 67

namespace FDMixer
{
    public partial class QuestionWindow
    {
        public delegate void ButtonEventHandler(object sender, EventArgs e);
        public event QuestionWindow.ButtonEventHandler OK_Pressed;
        public event QuestionWindow.ButtonEventHandler Cancel_Pressed;
        public enum eWindowType { Collection, FileList, Rename }
        public static TransString ts_Renamepanel = "#Rename panel";
        private eWindowType _WinType;
        private static TransString ts_Newcollection = "#Create collection";
        private static TransString ts_Newdirectorywindow = "#Open directory";
        private static TransString ts_Enterthenameofnewcollection = "#Enter the name of new collection:";

        public QuestionWindow()
        {
            Visibility = Visibility.Hidden;
            InitializeComponent();
            new WPFTranslation(this);
        }

        public eWindowType WinType
        {
            get { return _WinType; }
            set
            {
                // Collection and Rename both show gr_Coll and differ only in the title; Rename
                // leaves tbl_Center.Text as it was.
                _WinType = value;
                if (value == eWindowType.FileList)
                {
                    gr_Coll.Visibility = Visibility.Collapsed;
                    gr_FileList.Visibility = Visibility.Visible;
                    Title = ts_Newdirectorywindow;
                }
                else
                {
                    gr_Coll.Visibility = Visibility.Visible;
                    gr_FileList.Visibility = Visibility.Collapsed;
                    if (value == eWindowType.Collection)
                    {
                        Title = ts_Newcollection;
                        tbl_Center.Text = ts_Enterthenameofnewcollection;
                    }
                    else
                    {
                        MainWindow.Trace(MainWindow.DbgT.InnerDebug, "ts_Renamepanel = {0} / {1}", 5, new object[] { ts_Renamepanel, ts_Renamepanel.Translation });
                        Title = ts_Renamepanel.Translation;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the window first, then calls each subscriber in subscription order with null
        /// EventArgs. With no subscribers it only hides, and an exception in one handler stops the
        /// handlers after it.
        /// </summary>
        public void HideAndRaiseEvents(ButtonEventHandler Event)
        {
            Hide();
            if (Event != null)
                foreach (ButtonEventHandler d in Event.GetInvocationList())
                    d(this, null);
        }

        private void b_OK_Click(object sender, RoutedEventArgs e)
        {
            HideAndRaiseEvents(OK_Pressed);
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            HideAndRaiseEvents(Cancel_Pressed);
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive for reuse; closing counts as Cancel.
        /// </summary>
        private void w_RenamePanel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            HideAndRaiseEvents(Cancel_Pressed);
            e.Cancel = true;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                HideAndRaiseEvents(Cancel_Pressed);
        }

        /// <summary>
        /// This handler runs on both show and hide, but only the visible state does any work.
        /// </summary>
        private void w_RenamePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Common.WindowStyle.SetNoMinMaxButton(this);
            if (Visibility == Visibility.Visible)
            {
                // Focus is deferred through the dispatcher so it is set after the window has
                // finished showing.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (WinType == eWindowType.FileList)
                        tb_DirName.Focus();
                    else
                        tb_CollName.Focus();
                }));
                // In Rename mode the text is kept, so a name filled in by the caller before
                // showing survives.
                if (WinType != eWindowType.Rename)
                    tb_CollName.Text = tb_Directory.Text = tb_DirName.Text = "";
            }
        }

    }
}
