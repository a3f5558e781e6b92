/*
 * A loading window whose "loading" and "Cancel" captions are cached in a registry key named
 * FDMixer. On close it writes the current translations there; when shown it reads them back and
 * replaces the XAML text only with non-empty values. The key is opened lazily through slKey.
 * Cancel hides the window, sets MainWindow.DoNotSave and shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FDMixer
{
    public partial class FirstWindow
    {
        static EvveVex.TransString ts_Loading = "#Applicaltion loading...";
        static EvveVex.TransString ts_Cancel = "#Cancel";

        SLRegServiceLib.SLLocalMachineKeyClass _slKey;
        /// <summary>
        /// Creates and caches the key on first use and returns null after logging if that throws.
        /// If Create throws after construction, _slKey is already set, so later reads return that
        /// object.
        /// </summary>
        public SLRegServiceLib.SLLocalMachineKeyClass slKey
        {
            get
            {
                if ( _slKey == null )
                {
                    try
                    {
                        _slKey = new SLRegServiceLib.SLLocalMachineKeyClass();
                        _slKey.Create("FDMixer");
                    }
                    catch ( Exception e )
                    {
                        MainWindow.Trace(MainWindow.DbgT.Exception , "Can't open registry key ({0})" , 3 , e.Message);
                        return null;
                    }
                    return _slKey;
                }
                else
                    return _slKey;
            }
        }

        public FirstWindow()
        {
            InitializeComponent();
        }

        //---------------------- FirstWindow Event function -----------
        private void Window_Closing(object sender , System.ComponentModel.CancelEventArgs e)
        {
            if ( slKey != null )
            {
                try
                {
                    // Both writes share one try, so a failure on the first skips the second;
                    // errors are swallowed and never block closing.
                    slKey.SetStringValue("transLoading" , ts_Loading.Translation , 1);
                    slKey.SetStringValue("transCancel" , ts_Cancel.Translation , 1);
                }
                catch ( Exception ) { }
            }
        }

        private void Window_IsVisibleChanged(object sender , DependencyPropertyChangedEventArgs e)
        {
            // Each read has its own try, so a failed read of one caption leaves the other
            // unaffected.
            if ( this.Visibility == Visibility.Visible && slKey != null )
            {
                string strTranslation = "";
                try
                {
                    slKey.QueryStringValue("transLoading" , out strTranslation);
                    if ( strTranslation != null && strTranslation != "" )
                        tbl_Loading.Text = strTranslation;
                }
                catch { }

                string s2 = "";
                try
                {
                    slKey.QueryStringValue("transCancel" , out s2);
                    if ( s2 != null && s2 != "" )
                        b_Cancel.Content = s2;
                }
                catch { }
            }
        }

        private void b_Cancel_Click(object sender , RoutedEventArgs e)
        {
            this.Hide();
            // Set before Shutdown so the flag is already in place while shutdown runs.
            MainWindow.DoNotSave = true;
            App.Current.Shutdown();
        }
    }
}
