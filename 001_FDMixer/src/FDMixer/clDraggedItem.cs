/*
 * Holds the state of one drag: the dragged controls, where the mouse started, and the floating
 * text window that follows it. ShowDragWindow borrows that window from the main window on first
 * use, and clearing sender hides it and resets index.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FDMixer
	{
	public class clDraggedItem
		{
		object
			_sender;

		public Brush DefaultBackground;
		public Brush DefaultForeground;
		public Brush SelectedBackground = Brushes.LightCyan;
		public Brush SelectedForeground = Brushes.Violet;

		public int 
			index = -1;
		   
		public List<Control> 
			tvi_List = new List<Control>();

		public Point 
			StartPoint;

		public double 
			m_MouseStartX, 
			m_MouseStartY;

		public DragTextWindow 
			w_DragTextWindow;

		public object 
			sender
			{
			get
				{
				return _sender;
				} // get 
			set
				{
				// Null ends the drag, and dropping the window reference makes the next
				// ShowDragWindow fetch it again from the main window.
				if (value == null)
					{
					if (w_DragTextWindow != null)
						{
						w_DragTextWindow.Hide();
						w_DragTextWindow = null;
						} // if (w_DragTextWindow != null)
					index = -1;
					} // if (value == null)
				_sender = value;
				} // set 
			} // sender

		public void
			ShowDragWindow(MainWindow w_Main, string FileName="")
			{
			if (w_DragTextWindow == null)
				{
				w_DragTextWindow = w_Main.w_DragTextWindow;
				w_DragTextWindow.w_Main = w_Main;
				} // if (w_DragTextWindow == null)

			// With zero or one item the given file name is shown; otherwise a counted phrase is
			// built from the list size.
			if (tvi_List.Count<2) // один item 
				{ 
				w_DragTextWindow.dtw_TextBlock.Text = FileName;
				}
			else
				{
				w_DragTextWindow.dtw_TextBlock.Text = "Копируем " + w_Main.GetWordWithInflexion (tvi_List.Count,"файл");
				} // if (tvi_List.Count<2)
			w_DragTextWindow.Show();
			} // ShowDragWindow
		} // class clDraggedItem 
	} // namespace FDMixer
