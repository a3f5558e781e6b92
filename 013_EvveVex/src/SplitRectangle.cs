/*
 * Splits a rectangle by a thickness into an inner rectangle and four side geometries, each built
 * by Geometries.Make from two outer and two inner corners. The central geometry covers the inner
 * rectangle.
 */
namespace EvveVex {
using System.Windows;
using System.Windows.Media;

public class SplitRectangle {
    public Rect Outer;
    public Rect Inner;
    public Geometry Left;
    public Geometry Top;
    public Geometry Right;
    public Geometry Bottom;
    public Geometry Central;

    public SplitRectangle(Rect rect, Thickness th) {
        this.Outer = rect;

        // When the horizontal thickness exceeds the width, both side thicknesses become half the
        // width, so Inner cannot get a negative width.
        if (th.Width()>rect.Width) {
            th.Left=rect.Width/2;
            th.Right=th.Left;
            }
        if (th.Height()>rect.Height) {
            th.Top=rect.Height/2;
            th.Bottom=th.Top;
            }

        this.Inner = new Rect(
                rect.Left+th.Left,
                rect.Top+th.Top,
                rect.Width-th.Width(),
                rect.Height-th.Height()
        );

        // Sides thinner than this get Geometry.Empty instead of a thin sliver shape.
        const double epsilon=0.1;

        this.Left=th.Left<epsilon?Geometry.Empty:Geometries.Make(
            this.Outer.BottomLeft,
            this.Outer.TopLeft,
            this.Inner.TopLeft,
            this.Inner.BottomLeft
        );
        this.Top=th.Top<epsilon?Geometry.Empty:Geometries.Make(
            this.Outer.TopLeft,
            this.Outer.TopRight,
            this.Inner.TopRight,
            this.Inner.TopLeft
        );
        this.Right=th.Right<epsilon?Geometry.Empty:Geometries.Make(
            this.Outer.TopRight,
            this.Outer.BottomRight,
            this.Inner.BottomRight,
            this.Inner.TopRight
        );
        this.Bottom=th.Bottom<epsilon?Geometry.Empty:Geometries.Make(
            this.Outer.BottomRight,
            this.Outer.BottomLeft,
            this.Inner.BottomLeft,
            this.Inner.BottomRight
        );
        // Freezing makes it read-only, so it can be shared across threads.
        this.Central=new RectangleGeometry(this.Inner);
        this.Central.Freeze();
        }
    }
}
