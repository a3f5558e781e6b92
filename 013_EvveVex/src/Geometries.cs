/*
 * Builds frozen WPF geometries and drawings for control rendering: polygons and lines from point
 * lists, rectangles, ellipses, parsed path data, groups and bordered shapes. RoundRectangle
 * derives an inner rounded rectangle from an outer one and a border thickness, and cuts out the
 * ring between them. Drawings.MakeBorder paints such an outer and inner pair with a background
 * brush and a border brush. PolyBorder splits a border into four edge geometries through
 * SplitRectangle, so each edge can take its own brush, and can cut strips off the sides.
 * MouseLightBrush keeps one mutable radial brush and moves its centre to each mouse position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvveVex
{
    /// <summary>
    /// Frozen geometries made from points and rectangles.
    /// </summary>
    public static class Geometries
    {
        /// <summary>
        /// Builds one figure: the first point starts it, and the remaining points are joined by
        /// stroked straight segments with smooth joins. With no points the geometry stays empty;
        /// with one point the figure has only its start.
        /// </summary>
        static Geometry Figure(Point[] points, bool closed, bool filled)
        {
            var g = new StreamGeometry();
            using (var c = g.Open())
            {
                if (points.Length > 0)
                {
                    c.BeginFigure(points[0], filled, closed);
                    c.PolyLineTo(points.Skip(1).ToList(), true, true);
                }
            }
            return g.Freezed();
        }

        /// <summary>
        /// A closed polygon.
        /// </summary>
        public static Geometry Make(params Point[] points) { return Figure(points, true, true); }
        /// <summary>
        /// An open line through the points, for stroking.
        /// </summary>
        public static Geometry MakeLine(params Point[] points) { return Figure(points, false, false); }
        /// <summary>
        /// A closed, filled polygon.
        /// </summary>
        public static Geometry MakeFilled(params Point[] points) { return Figure(points, true, true); }
        public static Geometry MakeRect(double x, double y, double w, double h) { return new RectangleGeometry(new Rect(x, y, w, h)).Freezed(); }
        /// <summary>
        /// With rx and ry the corners become elliptical arcs of those radii.
        /// </summary>
        public static Geometry MakeRect(double x, double y, double w, double h, double rx, double ry) { return new RectangleGeometry(new Rect(x, y, w, h), rx, ry).Freezed(); }
        public static Geometry MakeEllipse(Rect rect) { return new EllipseGeometry(rect).Freezed(); }
        public static Geometry Parse(string data) { return Geometry.Parse(data).Freezed(); }
        /// <summary>
        /// Children are added in the order given. A GeometryGroup fills with the even-odd rule by
        /// default, so where two children overlap, the overlap is left unfilled.
        /// </summary>
        public static Geometry MakeGroup(params Geometry[] geometries)
        {
            var g = new GeometryGroup();
            foreach (var i in geometries) g.Children.Add(i);
            return g.Freezed();
        }
    }

    public static class Drawings
    {
        /// <summary>
        /// The background brush fills inner, the border brush the ring between outer and inner.
        /// </summary>
        public static Drawing MakeBorder(Geometry outer, Geometry inner, Brush back, Brush border)
        {
            // Exclude keeps outer minus inner, so the two drawings never overlap; back is drawn
            // first, then the ring.
            var ring = Geometry.Combine(outer, inner, GeometryCombineMode.Exclude, null);
            return MakeGroup(new GeometryDrawing(back, null, inner), new GeometryDrawing(border, null, ring));
        }

        public static Drawing MakeGroup(params Drawing[] drawings)
        {
            var g = new DrawingGroup();
            foreach (var d in drawings) g.Children.Add(d);
            return g.Freezed();
        }
    }

    /// <summary>
    /// A rectangle with rounded corners and a border of a given thickness: the outer shape, the
    /// inner shape (radii reduced by the border) and the border ring between them. Plain ignores
    /// the corner radii.
    /// </summary>
    public class RoundRectangle
    {
        public Rect Outer;
        public Rect Inner;
        public Geometry OuterGeometry;
        public Geometry InnerGeometry;
        public Geometry BorderGeometry;
        /// <summary>
        /// True when all four border sides are zero; BorderGeometry is then Geometry.Empty.
        /// </summary>
        public bool NoThickness;

        public RoundRectangle(Rect rect, Thickness border, CornerRadius radius, bool plain = false)
        {
            Outer = rect;
            if (plain) radius = new CornerRadius(0);
            NoThickness = border.Left == 0 && border.Top == 0 && border.Right == 0 && border.Bottom == 0;
            // Inner sizes never go below zero, and the Math.Min in the offset keeps Inner's corner
            // inside rect when a border is wider than rect. Example: rect (0,0,100,40) with a
            // border of 2 on each side gives Inner (2,2,96,36).
            var w = Math.Max(0, rect.Width - border.Left - border.Right);
            var h = Math.Max(0, rect.Height - border.Top - border.Bottom);
            Inner = new Rect(rect.Left + Math.Min(border.Left, rect.Width), rect.Top + Math.Min(border.Top, rect.Height), w, h);
            OuterGeometry = Make(Outer, radius.TopLeft, radius.TopRight, radius.BottomRight, radius.BottomLeft);
            // Each inner radius is the outer radius less the larger of its two adjoining border
            // sides, not below zero: radius 6 with borders of 2 and 3 gives 3.
            InnerGeometry = Make(Inner,
                Math.Max(0, radius.TopLeft - Math.Max(border.Left, border.Top)),
                Math.Max(0, radius.TopRight - Math.Max(border.Right, border.Top)),
                Math.Max(0, radius.BottomRight - Math.Max(border.Right, border.Bottom)),
                Math.Max(0, radius.BottomLeft - Math.Max(border.Left, border.Bottom)));
            BorderGeometry = NoThickness ? Geometry.Empty : Geometry.Combine(OuterGeometry, InnerGeometry, GeometryCombineMode.Exclude, null).Freezed();
        }

        /// <summary>
        /// Radii are capped at half the shorter side, so a 20×10 rect takes at most 5, and a total
        /// below 0.01 falls back to a plain RectangleGeometry. Otherwise the path starts just right
        /// of the top-left corner and runs clockwise, each side a line followed by a quarter arc
        /// whose size equals that corner's radius. A zero radius gives an arc of no size at a
        /// square corner.
        /// </summary>
        static Geometry Make(Rect r, double tl, double tr, double br, double bl)
        {
            var limit = Math.Min(r.Width, r.Height) / 2;
            tl = Math.Min(tl, limit); tr = Math.Min(tr, limit); br = Math.Min(br, limit); bl = Math.Min(bl, limit);
            if (tl + tr + br + bl < 0.01) return new RectangleGeometry(r).Freezed();
            var g = new StreamGeometry();
            using (var c = g.Open())
            {
                c.BeginFigure(new Point(r.Left + tl, r.Top), true, true);
                c.LineTo(new Point(r.Right - tr, r.Top), true, false);
                c.ArcTo(new Point(r.Right, r.Top + tr), new Size(tr, tr), 0, false, SweepDirection.Clockwise, true, false);
                c.LineTo(new Point(r.Right, r.Bottom - br), true, false);
                c.ArcTo(new Point(r.Right - br, r.Bottom), new Size(br, br), 0, false, SweepDirection.Clockwise, true, false);
                c.LineTo(new Point(r.Left + bl, r.Bottom), true, false);
                c.ArcTo(new Point(r.Left, r.Bottom - bl), new Size(bl, bl), 0, false, SweepDirection.Clockwise, true, false);
                c.LineTo(new Point(r.Left, r.Top + tl), true, false);
                c.ArcTo(new Point(r.Left + tl, r.Top), new Size(tl, tl), 0, false, SweepDirection.Clockwise, true, false);
            }
            return g.Freezed();
        }
    }

    /// <summary>
    /// A border split into its four edge trapezoids (SplitRectangle), so that each edge can take
    /// its own brush. Exclude cuts strips off the sides of the whole shape.
    /// </summary>
    public class PolyBorder
    {
        public SplitRectangle Split;
        public Geometry OuterGeometry;
        public Geometry BorderGeometry;

        /// <summary>
        /// The edges come from SplitRectangle over the whole outer rect. Exclude only shrinks
        /// OuterGeometry, and BorderGeometry is the edges intersected with that shrunk rectangle.
        /// Example: outer (0,0,100,50) with exclude.Left 10 gives OuterGeometry (10,0,90,50), so
        /// the left 10 units of border are cut away.
        /// </summary>
        public static PolyBorder FromExclude(Rect outer, Thickness border, Thickness exclude)
        {
            var p = new PolyBorder();
            p.Split = new SplitRectangle(outer, border);
            var w = Math.Max(0, outer.Width - exclude.Left - exclude.Right);
            var h = Math.Max(0, outer.Height - exclude.Top - exclude.Bottom);
            p.OuterGeometry = new RectangleGeometry(new Rect(outer.Left + exclude.Left, outer.Top + exclude.Top, w, h)).Freezed();
            var edges = Geometries.MakeGroup(p.Split.Left, p.Split.Top, p.Split.Right, p.Split.Bottom);
            p.BorderGeometry = Geometry.Combine(edges, p.OuterGeometry, GeometryCombineMode.Intersect, null).Freezed();
            return p;
        }

        /// <summary>
        /// The four edges filled with their brushes, clipped to clip and to the cut shape.
        /// </summary>
        public DrawingGroup MakeEdges(Brush left, Brush top, Brush right, Brush bottom, Geometry clip, double opacity)
        {
            var g = new DrawingGroup();
            g.Children.Add(new GeometryDrawing(left, null, Split.Left));
            g.Children.Add(new GeometryDrawing(top, null, Split.Top));
            g.Children.Add(new GeometryDrawing(right, null, Split.Right));
            g.Children.Add(new GeometryDrawing(bottom, null, Split.Bottom));
            // A null clip leaves OuterGeometry as the clip; otherwise only the part inside both is
            // shown.
            g.ClipGeometry = clip == null ? OuterGeometry : Geometry.Combine(clip, OuterGeometry, GeometryCombineMode.Intersect, null);
            g.Opacity = opacity;
            // Frozen only after the opacity is set, because a frozen group can no longer be
            // changed.
            g.Freeze();
            return g;
        }
    }

    /// <summary>
    /// A soft white light, as in FadeBorder, that follows the mouse.
    /// </summary>
    public class MouseLightBrush
    {
        /// <summary>
        /// Absolute mapping puts Center and the 40×30 radii in the painted element's own units. The
        /// colour fades from partly opaque white to transparent.
        /// </summary>
        readonly RadialGradientBrush Brush;

        public MouseLightBrush()
        {
            Brush = new RadialGradientBrush(Color.FromArgb(150, 255, 255, 255), Color.FromArgb(0, 255, 255, 255))
            {
                RadiusX = 40,
                RadiusY = 30,
                MappingMode = BrushMappingMode.Absolute
            };
        }

        /// <summary>
        /// Moves the same brush and returns it, so every caller shares one instance and sees each
        /// move. The gradient origin moves with the centre, which keeps the light symmetric.
        /// </summary>
        public Brush Move(Point point)
        {
            Brush.Center = point;
            Brush.GradientOrigin = point;
            return Brush;
        }
    }
}
