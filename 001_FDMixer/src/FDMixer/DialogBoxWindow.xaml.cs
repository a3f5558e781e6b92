using System;
using System.Windows;
using System.Windows.Controls;
using EvveVex;

namespace FDMixer
{
    /// <summary>
    /// Окно пользователя для его извещения и ввода ответов на вопросы
    /// </summary>
    public partial class DialogBox : Window
    {
        /// <summary>
        /// Делегат, отвечающий за вызов обработчика при нажатии клавиши ОК
        /// </summary>
        public Action OK_Pressed;
        /// <summary>
        /// Делегат, отвечающий за вызов обработчика при нажатии клавиши Отмена
        /// </summary>
        public Action Cancel_Pressed;

        // Variables
        private MessageBoxButton _Buttons = MessageBoxButton.OKCancel; // Какие кнопки должны отображаться
        private static TransString ts_OK = "#OK", ts_Cancel = "#Cancel", ts_Yes = "#Yes", ts_No = "#No"; // Переводы для команд

        /// <summary>
        /// Конструктор окна
        /// </summary>
        /// <param name="Header">Строка заголовка окна</param>
        /// <param name="Message">Текст сообщения</param>
        /// <param name="_Owner">Ссылка на окно владельца. Если не указано, то будет использовано текущее окно</param>
        public DialogBox(TransString Header, TransString Message, Window _Owner = null, object ToolTip = null)
        {
            InitializeComponent();

            Title = Header;
            tb.Trans().Text = Message;
            tb.ToolTip = ToolTip;
            // Without an owner, CenterOwner has nothing to center on.
            if (_Owner != null) Owner = _Owner;
        }

        // --- ПАРАМЕТРЫ ОКНА
        /// <summary>
        /// Какие кнопки должны отображаться
        /// </summary>
        public MessageBoxButton Buttons
        {
            get { return _Buttons; }
            set
            {
                _Buttons = value;
                if (_Buttons == MessageBoxButton.OK)
                {
                    // OK alone shows only the OK caption; Cancel is collapsed and OK moves to
                    // column 2 so it sits at the right edge where Cancel would be.
                    b_OK.Trans().Text = ts_OK.Translation;
                    b_Cancel.Visibility = Visibility.Collapsed;
                    Grid.SetColumn(b_OK, 2);
                }
                else
                {
                    // Every other choice shows both buttons, so Cancel is made visible again and
                    // OK is put back in column 1, undoing an earlier OK-only setting.
                    b_Cancel.Visibility = Visibility.Visible;
                    Grid.SetColumn(b_OK, 1);
                }
                // Any value other than OK, OKCancel or YesNo keeps both buttons but leaves their
                // captions as they were.
                if (_Buttons == MessageBoxButton.OKCancel)
                {
                    b_OK.Trans().Text = ts_OK.Translation;
                    b_Cancel.Trans().Text = ts_Cancel.Translation;
                }
                else if (_Buttons == MessageBoxButton.YesNo)
                {
                    // Yes and No reuse the OK and Cancel buttons, so OK_Pressed means Yes and
                    // Cancel_Pressed means No.
                    b_OK.Trans().Text = ts_Yes.Translation;
                    b_Cancel.Trans().Text = ts_No.Translation;
                }
            }
        }
        // --- ПАРАМЕТРЫ ОКНА

        /// <summary>
        /// Реакция на нажатие кнопки OK. Сразу же скрываем окно и выполняем все.
        /// </summary>
        private void b_OK_Click_1(object sender, RoutedEventArgs e)
        {

            // The window is hidden, not closed, before the handler runs, so the same instance can
            // be shown again and the handler may still read it.
            Hide();
            if (OK_Pressed != null)
                OK_Pressed();
        }

        // Событие нажатия на кнопку Отмена
        private void b_Cancel_Click_1(object sender, RoutedEventArgs e)
        {
            Hide();
            if (Cancel_Pressed != null)
                Cancel_Pressed();
        }

        // Событие загрузки окна
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // Закрытие окна
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        // Изменение видимости окна
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both showing and hiding, so each time the dialog appears OK has focus and
            // Enter confirms it.
            b_OK.Focus();
        }

        // Окно закрыто
        private void Window_Closed(object sender, EventArgs e)
        {
        }
    }
}
