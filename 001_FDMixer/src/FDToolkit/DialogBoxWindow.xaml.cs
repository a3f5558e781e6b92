/*
 * Shows a translated header and message with one or two buttons. It reports the user's choice
 * through the OK_Pressed and Cancel_Pressed callbacks after hiding itself, so the same instance
 * can be shown again.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;

using System.Windows.Media.Animation;

using EvveVex;

namespace FDToolkit {
    public partial class DialogBox : Window {
        public Action OK_Pressed = null, Cancel_Pressed = null;

        private static TransString ts_OK="#OK";
        private static TransString ts_Cancel="#Cancel";
        private static TransString ts_Yes = "#Yes";
        private static TransString ts_No = "#No";

        private MessageBoxButton _Buttons=MessageBoxButton.OKCancel;      
        /// <summary>
        /// OK alone collapses Cancel and moves OK to grid column 2, while any other value shows
        /// Cancel with OK in column 1. OKCancel and YesNo relabel both buttons; YesNoCancel keeps
        /// whatever captions the buttons already had.
        /// </summary>
        public MessageBoxButton Buttons {
            get { return _Buttons; }
            set {
                _Buttons = value;
                if (_Buttons == MessageBoxButton.OK) {
                    b_OK.Trans().Text=ts_OK.Translation;
                    b_Cancel.Visibility = Visibility.Collapsed;
                    Grid.SetColumn(b_OK, 2);
                }
                else {
                    b_Cancel.Visibility = Visibility.Visible;
                    Grid.SetColumn(b_OK, 1);
                }
                
                if (_Buttons==MessageBoxButton.OKCancel) {
                    b_OK.Trans().Text=ts_OK.Translation;
                    b_Cancel.Trans().Text=ts_Cancel.Translation;
                }

                if (_Buttons==MessageBoxButton.YesNo) {
                    b_OK.Trans().Text = ts_Yes.Translation;
                    b_Cancel.Trans().Text=ts_No.Translation;
                }
            }
        }

        public DialogBox(TransString Header, TransString Message, Window _Owner = null) {
            InitializeComponent();
            new WPFTranslation(this);
            Title = (string)Header;
            tb.Trans().Text=Message;
            if (_Owner != null) Owner = _Owner;
        }

        private void b_OK_Click_1(object sender, RoutedEventArgs e) {
            // The dialog is already hidden when the callback runs.
            this.Hide();
            if (OK_Pressed != null) OK_Pressed();
        }

        private void b_Cancel_Click_1(object sender, RoutedEventArgs e) {
            this.Hide();
            if (Cancel_Pressed != null) Cancel_Pressed();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Common.WindowStyle.SetNoMinMaxButton(this);
        }
    }
}
