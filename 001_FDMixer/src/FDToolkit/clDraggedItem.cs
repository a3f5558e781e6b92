using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace FDToolkit
{
// *************
// поддержка  Drag&Drop

public class clDraggedItem
{
public Point StartPoint;
public double m_MouseStartX;
public double m_MouseStartY;

//----------------------
// НУЖНО ДЛЯ ПОДДЕРЖКИ ПЕРЕТАСКИВАНИЯ
// сюда указатель на ListView, только если в нем перетаскивается
// определенный MediaItem
private object _sender=null;
/// <summary>
/// Setting null ends a drag: it hides and drops the floating label and resets index to -1.
/// </summary>
public object sender
  { get { return _sender; }
    set
       {
       if (value == null)
          {
          if (w_DragTextWindow != null)
             {w_DragTextWindow.Hide();w_DragTextWindow=null;}
          index = -1;
          }
       _sender = value;
       } }

//-----------------------
// решаем, выделенные или перетаскиваемый цвета (пока только текста)
public Brush DefaultBackground = null;
public Brush DefaultForeground = null;
/// <summary>
/// Background and text colours given to the item being dragged.
/// </summary>
public Brush SelectedBackground = Brushes.LightCyan; // его ставим перетаскиваемому объекту
public Brush SelectedForeground = Brushes.Violet; // его ставим перетаскиваемому объекту

public int index = -1; // индекс выделения
public DragTextWindow w_DragTextWindow = null;

// внутренний список выделенных объектов
public List<Control> tvi_List = new List<Control>();

/// <summary>
/// The first call borrows the label window from the main window and links it back; later calls
/// reuse it.
/// </summary>
public void ShowDragWindow(MainWindow w_Main, string FileName="")
   {
   if (w_DragTextWindow == null)
      {
      w_DragTextWindow = w_Main.w_DragTextWindow;
      w_DragTextWindow.w_Main = w_Main;
      }

   // Zero or one item shows the passed file name; two or more show a count with the noun inflected
   // for that number.
   if (tvi_List.Count<2)
      w_DragTextWindow.dtw_TextBlock.Text = FileName;
   else
      w_DragTextWindow.dtw_TextBlock.Text = "Копируем "+w_Main.GetWordWithInflexion(tvi_List.Count, "файл");
   
   w_DragTextWindow.Show();
   }
}//class clDraggedItem

}//namespace FDToolkit
