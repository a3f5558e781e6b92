/*
 * Modal message dialog. Show creates a MyBox owned by the active window, chooses which buttons are
 * visible from a MessageBoxButton value, and returns the result of ShowDialog. Error, Confirm,
 * ConfirmSave and ConfirmCloseProgram call Show with fixed titles and button sets.
 */
using System.Windows;
using Common;
using static Common.ExceptionEx;
using EvveVex;

namespace SLCommonWork
{
    public partial class MyBox : Window
    {
        static TransString mError = "#Error";
        static TransString mConfirm = "#Confirm";
        static TransString mCloseProgam = "#Are you sure you want to close {0}?";

        public MyBox()
        {
            InitializeComponent();
            new WPFTranslation(this);
        }

        public static bool? Show(string text, string title = null, MessageBoxButton button = MessageBoxButton.OK)
        {
            MyBox w = new MyBox();
            w.Owner = WindowHandle.ActiveWindow();
            w.Title = title.NotNull();
            w.labelText.Content = text;
            // OK shows only the close button. YesNo and YesNoCancel show the Yes/No panel instead,
            // and only YesNoCancel also shows Cancel. Enter presses Yes for YesNoCancel and No for
            // YesNo.
            w.buttonClose.Visibility = button == MessageBoxButton.OK ? Visibility.Visible : Visibility.Collapsed;
            w.panelYNC.Visibility = button != MessageBoxButton.OK ? Visibility.Visible : Visibility.Collapsed;
            w.buttonCancel.Visibility = button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            w.buttonYes.IsDefault = button == MessageBoxButton.YesNoCancel;
            w.buttonNo.IsDefault = button == MessageBoxButton.YesNo;
            return w.ShowDialog();
        }
        public static void Error(string text) => Show(text, mError);
        public static bool Confirm(string text) => Show(text, mConfirm, MessageBoxButton.YesNo).IsTrue();
        public static bool? ConfirmSave(string text) => Show(text, mConfirm, MessageBoxButton.YesNoCancel);
        /// <summary>
        /// AppInfo.DefaultTitle fills the {0} slot of the close question.
        /// </summary>
        public static bool ConfirmCloseProgram() => Show(mCloseProgam.Format(TransString.Untranslatable(AppInfo.DefaultTitle)), mConfirm, MessageBoxButton.YesNo).IsTrue();

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it, and that value
        /// becomes what Show returns: true here, false from No.
        /// </summary>
        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
