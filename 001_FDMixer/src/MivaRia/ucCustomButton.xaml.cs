/*
 * Builds an image-skinned button whose face is a nine-slice picture: a 3×3 grid with fixed border
 * rows and columns around a stretching centre, each cell painted with its own slice of one
 * composed image. Each LayerType except NotDefined has one bitmap slot, filled from image files by
 * LoadFile or LoadMultiplyFiles or copied from another button. Overlay stacks the chosen layers
 * into one image and records which of them were drawn. The BottomLayer, IsEnabled and Border
 * setters choose layers and pass the result to ClipImageAndFill, which slices it into the nine
 * cells. A caption or a single element sits in the centre cell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MivaRia
{
  /// <summary>
  /// Interaction logic for ucCustomButton.xaml
  /// </summary>
  /// 
  /// Main Idea:
  /// The button is fulfilled from 5(9) images by:
  /// horisontal:  left border, center,right border
  ///    +   vertical:  top border, center,bot border
  /// center is equal to WPF button;
  /// button span is 15 points on each direction.
  ///                                                    
  /// Class contain button panel and set of images (cs.Layers):  Button,ButtonDisabled, BgndNormal, BgndPlay ..
  /// Caption display button caption inside panel.
  /// Background for button -- select from set of layers (overlay may be)
  public partial class ucCustomButton : UserControl
  {
    /// <summary>
    /// One bitmap slot per layer type. bs stays null until a file is loaded, and null slots are
    /// skipped when layers are composed.
    /// </summary>
    public class stSubstrateLayer
    {
      public BitmapSource bs;          //Image
      public LayerType LrType;
      public stSubstrateLayer(LayerType LayerTp = LayerType.NotDefined,BitmapSource BitmapSrc = null)
      {
        LrType = LayerTp;
        bs = BitmapSrc;
      }
    }
    /// <summary>
    /// Pairs a file name, which is appended to the path prefix given to LoadFile, with the layer it
    /// fills; NotDefined entries are skipped.
    /// </summary>
    public class stLayerDefinition
    {
      public LayerType LrType;
      public string FileName;
      public stLayerDefinition(string _FileName = "",LayerType _LrType = LayerType.NotDefined)
      {
        FileName = _FileName;
        LrType = _LrType;
      }
    }
    public class clCustomButton : System.Windows.Controls.Button
    {
      /// <summary>
      /// Sets the size of the fixed border rows and columns built in the constructor, and also the
      /// size of each border slice cut in ClipImageAndFill.
      /// </summary>
      public static int BorderWidth = 15;
      private List<stSubstrateLayer> Layers = new List<stSubstrateLayer>();
      public List<LayerType> LayerTypes = new List<LayerType>();
      public Grid BtnGrid = new Grid();
      public TextBlock tb_Caption = new TextBlock();
      /// <summary>
      /// This hides Object.ToString rather than overriding it, so it applies only when called
      /// through a clCustomButton reference.
      /// </summary>
      public new string ToString() { return Text; }
      /// <summary>
      /// Sets both the button and the inner grid, because the grid covers the button's whole
      /// content area.
      /// </summary>
      public Boolean AllowDrop { get { return BtnGrid.AllowDrop; } set { base.AllowDrop = BtnGrid.AllowDrop = value; } }
      public object ToolTip { set { BtnGrid.ToolTip = value; } get { return BtnGrid.ToolTip; } }
      public virtual string Text    //derived class change this property (add is possible)
      {
        set
        {
          tb_Caption.Text = value;
          tb_Caption.Visibility = Visibility.Visible;
        }
        get
        {
          return tb_Caption.Text;
        }
      }
      /// <summary>
      /// Raised from BtnGrid's left mouse-button down, not from Button.Click.
      /// </summary>
      public RoutedEventHandler Click;
      Grid[,] InnerGrids = new Grid[3, 3];
      Grid ContentOfBtnGrid = new Grid();          //contains content: if visible and one image - almost button
      public clCustomButton(clCustomButton BaseCB=null)
      {
        BtnGrid.Tag = this;
        // A transparent background, unlike a null one, makes the whole grid hit-testable, so
        // clicks anywhere on it reach the mouse handler.
        BtnGrid.Background = System.Windows.Media.Brushes.Transparent;
        base.Content = BtnGrid;
        BtnGrid.MouseLeftButtonDown += BtnGrid_MouseLeftButtonDown;
        // FindResource throws if app_BlankButtonStyle cannot be found in the resource lookup.
        Style = FindResource("app_BlankButtonStyle") as Style;

        BtnGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
        BtnGrid.VerticalAlignment = VerticalAlignment.Stretch;
        LayerType Nd = LayerType.NotDefined;
        // On an enum, GetFields also returns the instance field value__ of type int, which the
        // type check excludes. This leaves one slot per named value from Button to BorderAllow, in
        // declaration order.
        System.Reflection.FieldInfo[] FiList = LayerType.NotDefined.GetType().GetFields();
        foreach (System.Reflection.FieldInfo fi in FiList)
        {
          if ((fi.FieldType != typeof(int)) && (((LayerType)(fi.GetValue(Nd))) != LayerType.NotDefined))
            Layers.Add(new stSubstrateLayer((LayerType)fi.GetValue(Nd), null));
        }

                                                            //define and fill BtnGrid
        for (int i = 0; i < 3; i++)
        {
          BtnGrid.ColumnDefinitions.Add(new ColumnDefinition());
          BtnGrid.RowDefinitions.Add(new RowDefinition());
          // The middle row and column keep the default star size and take the remaining space; the
          // outer ones are fixed at BorderWidth.
          if (i == 1) continue;
          BtnGrid.ColumnDefinitions[i].Width = new GridLength(BorderWidth);
          BtnGrid.RowDefinitions[i].Height = new GridLength(BorderWidth);
        }
        for (int col = 0; col < 3; col++)
        {
          for (int row = 0; row < 3; row++)
          {
            Grid gr = new Grid();
            Grid.SetColumn(gr, col);
            Grid.SetRow(gr, row);
            // Aqua shows only until ClipImageAndFill replaces the background with an image slice.
            // The -0.5 margin makes neighbouring cells overlap.
            gr.Background = System.Windows.Media.Brushes.Aqua;
            gr.Margin = new System.Windows.Thickness(-0.5);
            BtnGrid.Children.Add(gr);
            InnerGrids[col, row] = gr;
          }
        }
                                                             //Content of inner grid
        BtnGrid.Children.Add(ContentOfBtnGrid);
                                                              //Caption of inner grid
        tb_Caption.HorizontalAlignment = HorizontalAlignment.Center;
        tb_Caption.VerticalAlignment = VerticalAlignment.Center;
        tb_Caption.TextWrapping = TextWrapping.Wrap;
        tb_Caption.TextAlignment = TextAlignment.Center;
        Grid.SetColumn(tb_Caption, 1);
        Grid.SetRow(tb_Caption, 1);

        Grid.SetColumn(ContentOfBtnGrid, 1);
        Grid.SetRow(ContentOfBtnGrid, 1);

        BtnGrid.Children.Add(tb_Caption);
        // A template button's bitmaps are cloned into this button; the face is painted only once a
        // layer setter runs.
        if (BaseCB != null)
        CopyLayers(BaseCB.Layers);
      }
      /// <summary>
      /// A string becomes the caption. Any other value hides the caption and, if it is a
      /// FrameworkElement, replaces the centre content. The getter returns either the caption text
      /// or the content grid itself, not the element that was set.
      /// </summary>
      public new Object Content
      {
        set
        {   //Setup Content - one image or Text
          if (value is string)
          {
            Text = value as string;
            return;
          }
          tb_Caption.Visibility = Visibility.Hidden;              //hide text
          if (!(value is FrameworkElement)) return;
          ContentOfBtnGrid.Children.Clear();
          ContentOfBtnGrid.Children.Add(value as FrameworkElement);   //show image
        }
        get
        {
          if (tb_Caption.Visibility == Visibility.Visible)
            return tb_Caption.Text;
          else return ContentOfBtnGrid;
        }
      }
      void BtnGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
        if (Click != null) Click(this, e);
        // Marking the event handled stops it bubbling further up the element tree.
        e.Handled = true;
      }
      public void CopyLayers(clCustomButton BaseCB)
      {
        CopyLayers(BaseCB.Layers);
      }
      /// <summary>
      /// Replaces every slot with a copy of the given one, cloning each bitmap so the two buttons
      /// hold separate bitmap objects.
      /// </summary>
      public void CopyLayers(List<stSubstrateLayer> ExtLayers)
      {
        Layers.Clear();
        foreach (stSubstrateLayer sl in ExtLayers)
        {
          Layers.Add(new stSubstrateLayer(sl.LrType,sl.bs != null ? sl.bs.Clone() : null));
        }
      }
      //Return instance of layer class if find by LrType
      stSubstrateLayer GetLayer(LayerType LrType)
      {
        foreach (stSubstrateLayer sl in Layers)
        {
          if (sl.LrType == LrType) return sl;
        }
        return null;
      }
      /// <summary>
      /// Stops at the first file that fails and returns false, leaving the layers loaded before it
      /// in place; on success it shows the BgndNormal background.
      /// </summary>
      public Boolean LoadMultiplyFiles(List<stLayerDefinition> LDList,string sPath ="")
      {
        foreach (stLayerDefinition ld in LDList)
        {
          if (! LoadFile(ld,sPath)) return false;
        }
        BottomLayer = LayerType.BgndNormal;
        return true;
      }
      public Boolean LoadFile(stLayerDefinition LrDef,string sPath = "")
      {
        if (LrDef.LrType == LayerType.NotDefined) return true;   // skip
        // The prefix is joined by plain concatenation, so it needs a trailing separator, and the
        // result must be an absolute path.
        return LoadFile(sPath + LrDef.FileName,LrDef.LrType);
      }
      /// <summary>
      /// Any exception while opening or decoding, including a relative path rejected by
      /// UriKind.Absolute, returns false and leaves the slot unchanged. LrType must have a slot, so
      /// NotDefined does not belong here.
      /// </summary>
      public Boolean LoadFile(string path, LayerType LrType)     //return success - read right or not  
      {
        BitmapImage BI = new BitmapImage();
        try
        {
          BI.BeginInit();
          BI.UriSource = new Uri(path, UriKind.Absolute);
          BI.EndInit();
        }
        catch { return false; } //cannot read file probable not created yet

        // Pixels are copied as 32-bit values with a stride of four bytes per pixel, then rebuilt
        // as a Bgra32 WriteableBitmap at the source DPI.
        uint[] pixels = new uint[BI.PixelWidth * BI.PixelHeight];
        BI.CopyPixels(pixels, BI.PixelWidth * 4, 0);
        WriteableBitmap WBi = new WriteableBitmap(BitmapSource.Create
                                  (BI.PixelWidth, BI.PixelHeight, BI.DpiX, BI.DpiY, PixelFormats.Bgra32, BI.Palette, pixels, BI.PixelWidth * 4));
        GetLayer(LrType).bs = WBi;
        return true;
      }
      /// <summary>
      /// Draws each requested layer that has a bitmap at the origin and at its pixel size, with
      /// later layers on top, and records the drawn types in LayerTypes. Missing or NotDefined
      /// layers are skipped without error.
      /// </summary>
      public ImageSource Overlay(params LayerType[] LrTypes )
      {
        DrawingGroup Overlay = new DrawingGroup();
        LayerTypes.Clear();
        foreach (LayerType l in LrTypes)
        {
          stSubstrateLayer sublr = GetLayer(l);
          if ((sublr != null) && (sublr.bs != null))
          {
            LayerTypes.Add(l);
            ImageDrawing imgDrawing = new ImageDrawing(sublr.bs, new Rect(0, 0, sublr.bs.PixelWidth, sublr.bs.PixelHeight));
            Overlay.Children.Add(imgDrawing);
          }
        }
        return new DrawingImage(Overlay);
      }
      public LayerType BottomLayer
      {
        get 
        { 
          // Returns the first layer actually drawn by the last Overlay call. If BgndNormal has no
          // bitmap, Overlay(BgndNormal, Button, BorderNormal) records [Button, BorderNormal], so
          // this returns Button.
          if (LayerTypes.Count == 0) return LayerType.NotDefined;
          return LayerTypes[0]; 
        }
        set
        {
          // Ignored while the button is disabled or for NotDefined; otherwise it puts the new
          // background under the button face and the current border.
          if (!IsEnabled) return;
          if (value == LayerType.NotDefined) return;
          ClipImageAndFill(Overlay(value,  LayerType.Button, Border));
        }
      }
      public Boolean IsEnabled 
      { 
        set 
        { 
          // The enabled state is kept on the caption TextBlock. When disabled, the current
          // background is drawn with ButtonDisabled and no border, since NotDefined has no slot;
          // enabling restores Button and Border.
          tb_Caption.IsEnabled = value;  
          ClipImageAndFill(Overlay(BottomLayer, 
          value? LayerType.Button: LayerType.ButtonDisabled,
          value? Border: LayerType.NotDefined)); 
        } 
        get {return tb_Caption.IsEnabled;} 
      }
      private LayerType _Border = LayerType.BorderNormal;
      public LayerType Border
      {
        set
        {
          _Border = value;
          // Stores the border and recomposes the face with the Button layer, whether or not the
          // button is enabled.
          ClipImageAndFill(Overlay(BottomLayer,  LayerType.Button,value));
        }
        get
        {
          return _Border;
        }
      }
      public void ClipImageAndFill(ImageSource imgSource)
      {
        // Size comes from the first loaded layer, so all layer images are expected to share that
        // size. With no layer loaded, sizes stay 0 and the centre viewbox gets a zero width.
        double PixelWidth = 0, PixelHeight = 0;
        foreach (stSubstrateLayer sublr in Layers)
        {
          if (sublr.bs != null)
          {
            PixelWidth = sublr.bs.PixelWidth;
            PixelHeight = sublr.bs.PixelHeight;
            break;
          }
        }
        // Example with a 100×40 image and BorderWidth 15: columns cut x 0, 15, 85 with widths 15,
        // 70, 15, and rows cut y 0, 15, 25 with heights 15, 10, 15. The corners keep their size
        // while the centre slice stretches to fill the middle cell.
        double Rx = BorderWidth, Ry = BorderWidth;
        for (int i = 0; i < 3; i++)  //definition of a grids columns
        {
          for (int j = 0; j < 3; j++)
          {
            ImageBrush ib = new ImageBrush(imgSource);
            double x, y;
            double cx, cy;
            if (i == 0) x = 0; else if (i == 1) x = Rx; else x = (PixelWidth) - Rx;
            // Math.Max keeps the centre size non-negative when the image is smaller than two
            // borders.
            if (i == 1) cx = Math.Max(0, (PixelWidth) - 2 * Rx); else cx = Rx;
            if (j == 0) y = 0; else if (j == 1) y = Ry; else y = (PixelHeight) - Ry;
            if (j == 1) cy = Math.Max(0, (PixelHeight) - 2 * Ry); else cy = Ry;
            // Absolute units measure the viewbox in the composed image's own coordinates, which
            // match the layer pixel sizes used by Overlay.
            ib.ViewboxUnits = BrushMappingMode.Absolute;
            ib.Viewbox = new Rect(x, y, cx, cy);
            InnerGrids[i, j].Background = ib;
          }
        }
      }
    }

    /// <summary>
    /// Declaration order sets the order of the layer slots made in the constructor; NotDefined gets
    /// no slot.
    /// </summary>
    public enum LayerType : int
    {
      NotDefined = 0,
      Button = 1,
      ButtonDisabled = 2,
      BgndPlay = 3,
      BgndNormal = 4,
      BgndSelect = 5,
      BorderNormal = 6,
      BorderReject = 7,
      BorderAllow = 8
    }
  }
}
