/*
 * Defines shared brushes, drawings and geometries for small glyphs: check box and radio button
 * faces, expander chevrons, triangles, a close cross, a lock and grid icons. Most faces are drawn
 * in a 14 by 14 box and built from simpler pieces, such as a face plus a mark. Static fields
 * initialize in the order written, so each field has to stay below the fields it uses; moved above
 * them, it would read null.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace EvveVex
{
	public static class Bullets
	{
		/// <summary>
		/// Alpha values out of 255 make these semi-transparent: the border is black at 80 and the
		/// background is white at 140.
		/// </summary>
		public static readonly Brush Border = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0)).Freezed();
		public static readonly Brush BorderLight = new SolidColorBrush(Color.FromArgb(48, 0, 0, 0)).Freezed();
		public static readonly Brush Background = new SolidColorBrush(Color.FromArgb(140, 255, 255, 255)).Freezed();
		public static readonly Brush Foreground = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)).Freezed();
		/// <summary>
		/// One pen 1.7 wide, in the Foreground brush, draws every check mark and chevron.
		/// </summary>
		static System.Windows.Media.Pen CheckPen = new System.Windows.Media.Pen(Foreground, 1.7).Freezed();
		/// <summary>
		/// The check runs from (3,7) down to (6,11) and then up to (11,3) inside the 14 unit face.
		/// </summary>
		public static readonly Drawing CheckMark = new GeometryDrawing(null, CheckPen, Geometries.MakeLine(new Point( 3, 7 ), new Point( 6, 11 ), new Point( 11, 3 ))).Freezed();
		/// <summary>
		/// Each chevron sits around the face centre (7,7); for example, the down mark has its tip
		/// at (7,9) between arms at y 6.
		/// </summary>
		public static readonly Drawing ExpanderDownMark = new GeometryDrawing(null, CheckPen, Geometries.MakeLine(new Point( 4, 6 ), new Point( 7, 9 ), new Point( 10, 6 ))).Freezed();
		public static readonly Drawing ExpanderUpMark = new GeometryDrawing(null, CheckPen, Geometries.MakeLine(new Point( 4, 8 ), new Point( 7, 5 ), new Point( 10, 8 ))).Freezed();
		public static readonly Drawing ExpanderLeftMark = new GeometryDrawing(null, CheckPen, Geometries.MakeLine(new Point( 8, 4 ), new Point( 5, 7 ), new Point( 8, 10 ))).Freezed();
		public static readonly Drawing ExpanderRightMark = new GeometryDrawing(null, CheckPen, Geometries.MakeLine(new Point( 6, 4 ), new Point( 9, 7 ), new Point( 6, 10 ))).Freezed();

		/// <summary>
		/// An outer 14 square and an inner square inset by 1 give a frame 1 unit wide.
		/// </summary>
		public static readonly Drawing CheckBoxUnchecked = Drawings.MakeBorder(Geometries.MakeRect(0, 0, 14, 14), Geometries.MakeRect(1, 1, 12, 12), Background, Border);
		/// <summary>
		/// The 8 unit square at (3,3) leaves 3 units on each side, which centres it in the face.
		/// </summary>
		public static readonly Drawing CheckBoxIndeterminate = Drawings.MakeGroup(CheckBoxUnchecked, new GeometryDrawing(Border, null, Geometries.MakeRect(3, 3, 8, 8)));
		public static readonly Drawing CheckBoxChecked = Drawings.MakeGroup(CheckBoxUnchecked, CheckMark);

		public static readonly Drawing RadioButtonUnchecked = Drawings.MakeBorder(Geometries.MakeEllipse(new Rect(0, 0, 14, 14)), Geometries.MakeEllipse(new Rect(1, 1, 12, 12)), Background, Border);
		public static readonly Drawing RadioButtonIndeterminate = Drawings.MakeGroup(RadioButtonUnchecked, new GeometryDrawing(Border, null, Geometries.MakeEllipse(new Rect(3, 3, 8, 8))));
		/// <summary>
		/// The 6 unit dot at (4,4) is centred the same way: 4 + 6 + 4 = 14.
		/// </summary>
		public static readonly Drawing RadioButtonChecked = Drawings.MakeGroup(RadioButtonUnchecked, new GeometryDrawing(Foreground, (Pen)null, new EllipseGeometry(new Rect(4, 4, 6, 6))));

		/// <summary>
		/// Each triangle is 4 units deep and 8 long, pointing in the named direction.
		/// </summary>
		public static readonly Geometry TriangleLeft = Geometries.MakeFilled(new Point(0, 4), new Point(4, 0), new Point(4, 8));
		public static readonly Geometry TriangleUp = Geometries.MakeFilled(new Point(0, 4), new Point(4, 0), new Point(8, 4));
		public static readonly Geometry TriangleRight = Geometries.MakeFilled(new Point(0, 0), new Point(4, 4), new Point(0, 8));
		public static readonly Geometry TriangleDown = Geometries.MakeFilled(new Point(0, 0), new Point(8, 0), new Point(4, 4));

		/// <summary>
		/// The path traces a cross inside an 8 by 8 square.
		/// </summary>
		public static readonly Geometry CloseSign = Geometries.Parse("M0,0 L1,0 L4,3 L7,0 L8,0 L8,1 L5,4 L8,7 L8,8 L7,8 L4,5 L1,8 L0,8 L0,7 L3,4 L0,1");

		/// <summary>
		/// Expander buttons reuse the round radio face with a chevron drawn on top.
		/// </summary>
		public static readonly Drawing ExpanderDown = Drawings.MakeGroup(RadioButtonUnchecked, ExpanderDownMark);
		public static readonly Drawing ExpanderUp = Drawings.MakeGroup( RadioButtonUnchecked, ExpanderUpMark );
		public static readonly Drawing ExpanderLeft = Drawings.MakeGroup( RadioButtonUnchecked, ExpanderLeftMark );
		public static readonly Drawing ExpanderRight = Drawings.MakeGroup( RadioButtonUnchecked, ExpanderRightMark );

		private static Geometry MakeLock(Size body, Size handle)
		{
			// offset centres the shackle over the body: for a body 8 wide and a handle 6 wide it
			// is (8 - 6) / 2 = 1.
			double offset = (body.Width - handle.Width) / 2;
			// The shackle is a rounded rect minus a rect inset by 1 on the left, right and top,
			// which leaves a loop 1 unit thick. It reaches 2 below the handle height, so it
			// overlaps the body that starts at handle.Height, and the union joins the two.
			return Geometry.Combine(new RectangleGeometry(new Rect(0, handle.Height, body.Width, body.Height), 1, 1),
				Geometry.Combine(new RectangleGeometry(new Rect(offset, 0, handle.Width, handle.Height + 2), 2, 2),
				new RectangleGeometry(new Rect(offset + 1, 1, handle.Width - 2, handle.Height + 2), 1, 1), GeometryCombineMode.Exclude, Transform.Identity), GeometryCombineMode.Union, Transform.Identity).Freezed();
		}
		public static readonly Geometry Lock = MakeLock( new Size(8, 6), new Size(6, 4) );
		private static  Geometry MakeNineRect(double len, double sep)
		{
			// sep becomes the stride between squares, so MakeNineRect(3, 2) places 3 unit squares
			// at 0, 5 and 10 on each axis, spanning 13.
			sep += len;
			return Geometries.MakeGroup(
				Geometries.MakeRect(0, 0, len, len, 0, 0), Geometries.MakeRect(sep, 0, len, len, 0, 0), Geometries.MakeRect(sep*2, 0, len, len, 0, 0),
				Geometries.MakeRect(0, sep, len, len, 0, 0), Geometries.MakeRect(sep, sep, len, len, 0, 0), Geometries.MakeRect(sep*2, sep, len, len, 0, 0),
				Geometries.MakeRect(0, sep*2, len, len, 0, 0), Geometries.MakeRect(sep, sep*2, len, len, 0, 0), Geometries.MakeRect(sep*2, sep*2, len, len, 0, 0));
		}
		public static readonly Geometry NineRects = MakeNineRect( 3, 2 );

		private static Geometry MakeThreeRect(double len, double sep)
		{
			sep += len;
			// The bars are len wide and twice the stride tall; for (3, 2) they stand at x 0, 5 and
			// 10 and are 10 high.
			return Geometries.MakeGroup(Geometries.MakeRect(0, 0, len, sep*2, 0, 0), Geometries.MakeRect(sep, 0, len, sep*2, 0, 0), Geometries.MakeRect(sep*2, 0, len, sep * 2, 0, 0));
		}
		public static readonly Geometry ThreeRects = MakeThreeRect(3, 2);
	}
}
