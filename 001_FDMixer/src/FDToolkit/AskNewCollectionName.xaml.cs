/*
 * A reusable dialog asks for a name in one of three modes. Setting WinType switches which input
 * grid is shown and sets the title. OK, Cancel, Escape and the close button all hide the window
 * first and then call each subscriber of the matching event. Closing is cancelled, so the same
 * instance can be shown again. Each time the window becomes visible, the right text box gets focus
 * and, except in Rename mode, the inputs are cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using EvveVex;

namespace FDToolkit
{
	/// <summary>
	/// Interaction logic for QuestionWindow.xaml
	/// </summary>
	public partial class QuestionWindow : Window
	{
		public delegate void ButtonEventHandler(object sender, EventArgs e);
		public event ButtonEventHandler OK_Pressed;
		public event ButtonEventHandler Cancel_Pressed;

		public enum eWindowType { Collection, FileList, Rename }
		/// <summary>
		/// Starts as Collection until a caller sets WinType.
		/// </summary>
		eWindowType _WinType = eWindowType.Collection;
		public eWindowType WinType
		{
			get
			{
				return _WinType;
			}
			// FileList shows its own grid, while Collection and Rename share the collection grid.
			// Only Collection sets the prompt text, so Rename keeps whatever prompt text was there
			// before.
			set
			{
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
						Title = ts_Renamepanel;
					}
				}
			}
		}

		public QuestionWindow()
		{
			Visibility = Visibility.Hidden;
			InitializeComponent();
			new WPFTranslation(this);
		}

		//Для того, чтобы любой обработчик события мог закрыть это окно, сначала запускается окно (спрятанное), а потом происходит вызов назначенного обработчика
		public void HideAndRaiseEvents(ButtonEventHandler Event)
		{
			Hide();

			// Event is null when nothing has subscribed, and then hiding is the only effect.
			if (Event != null)
			{
				foreach (var inv in Event.GetInvocationList())
				{
					// Handlers are called one by one in subscription order, and they receive null
					// as their EventArgs.
					inv.DynamicInvoke(this, null);
				}
			}
		}

		private void b_OK_Click(object sender, RoutedEventArgs e)
		{
			HideAndRaiseEvents(OK_Pressed);
		}

		private void b_Cancel_Click(object sender, RoutedEventArgs e)
		{
			HideAndRaiseEvents(Cancel_Pressed);
		}

		private void w_RenamePanel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			HideAndRaiseEvents(Cancel_Pressed);
			// Cancelling the close keeps the window object alive, so the close button acts like
			// Cancel.
			e.Cancel = true;
		}

		private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Only Escape is handled here. Other keys pass through to the controls.
			if (e.Key == System.Windows.Input.Key.Escape)
				HideAndRaiseEvents(Cancel_Pressed);
		}

		private void w_RenamePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Common.WindowStyle.SetNoMinMaxButton(this);

			if (Visibility == System.Windows.Visibility.Visible)
			{
				// Focusing is queued on the dispatcher, so it runs after the visibility change has
				// finished processing.
				Application.Current.Dispatcher.BeginInvoke((Action)(() =>
				{
					if (WinType == eWindowType.FileList)
						tb_DirName.Focus();
					else
						tb_CollName.Focus();
				}));

				// Rename mode keeps the existing text, so a caller can prefill the current name
				// before showing the window.
				if (WinType != eWindowType.Rename)
					tb_DirName.Text = tb_CollName.Text = tb_Directory.Text = "";
			}
		}

		public static TransString ts_Renamepanel = (TransString)"#Rename panel";
		static TransString ts_Newcollection = (TransString)"#Create collection";
		static TransString ts_Newdirectorywindow = (TransString)"#Create directory window";
		static TransString ts_Enterthenameofnewcollection = (TransString)"#Enter the name of new collection:";
	}
}
