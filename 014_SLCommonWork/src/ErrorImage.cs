/*
 * Builds, on first read of Instance, a placeholder picture (an 800 by 600 gray rectangle crossed
 * by two silver diagonals 10 units wide) and keeps it in a static field for every later read.
 */
using System.Windows;
using System.Windows.Media;
using static Common.ExceptionEx;

namespace SLCommonWork
{
    public static class ErrorImage
    {
        /// <summary>
        /// Null until Instance is first read; after that it holds the one shared image.
        /// </summary>
        static ImageSource _ErrImage;
        public static ImageSource Instance
        {
            get
            {
                if (_ErrImage == null)
                {
                    int w = 800, h = 600;                                   //图像尺寸
                    DrawingGroup drawingGroup = new DrawingGroup();         //创建图画几何组
                    Pen pen = new Pen(Brushes.Silver, 10);                  //线条为银灰色
                    drawingGroup.Children.Add(new GeometryDrawing(Brushes.Gray, null,
                        new RectangleGeometry(new Rect(0, 0, w, h))));      //添加灰色方形几何
                    drawingGroup.Children.Add(new GeometryDrawing(null, pen,
                        new LineGeometry(new Point(0, 0), new Point(w, h)))); //添加银灰色对角线
                    drawingGroup.Children.Add(new GeometryDrawing(null, pen,
                        new LineGeometry(new Point(w, 0), new Point(0, h))));  //添加银灰色对角线
                    // Freezing the drawing and then the image makes both read-only, so the cached
                    // instance can be used by many elements and from any thread.
                    drawingGroup.Freeze();
                    _ErrImage = new DrawingImage(drawingGroup);
                    _ErrImage.Freeze();
                }
                return _ErrImage;
            }
        }
    }
}
