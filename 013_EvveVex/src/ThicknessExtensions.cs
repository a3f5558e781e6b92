using System;
using System.Windows;

namespace EvveVex
{

    public static class ThicknessExtensions
    {

        /// <summary>
        /// Gets the total width of the thickness.
        /// </summary>
        /// <param name="th">The thickness.</param>
        /// <returns>Width of the thickness.</returns>
        public static double Width(this Thickness th)
        {
            // This is the horizontal space the margin takes up, e.g. Left 4 and Right 6 give 10.
            return th.Left + th.Right;
        }

        /// <summary>
        /// Gets the total height of the thickness.
        /// </summary>
        /// <param name="th">The thickness.</param>
        /// <returns>Height of the thickness.</returns>
        public static double Height(this Thickness th)
        {
            return th.Top + th.Bottom;
        }

        /// <summary>
        /// Thins the rectangle by the thickness.
        /// </summary>
        /// <param name="rect">The rectangle to thin.</param>
        /// <param name="th">The thickness to thin the rectangle by.</param>
        /// <returns>A thinner rectangle.</returns>
        public static Rect Thin(this Rect rect, Thickness th)
        {
            // The origin moves in by Left and Top, and the size shrinks by both opposite sides.
            // The size is clamped at 0 because Rect rejects a negative width or height. Example:
            // (10,10,100,50) thinned by (5,5,5,5) gives (15,15,90,40). Thinned by 30 on every
            // side, the origin still moves to (40,40), but the height becomes 0 instead of -10.
            return new Rect(rect.Left + th.Left, rect.Top + th.Top,
                Math.Max(0, rect.Width - th.Left - th.Right), Math.Max(0, rect.Height - th.Top - th.Bottom));
        }

        /// <summary>
        /// Thins the rectangle by a single value.
        /// </summary>
        /// <param name="rect">The rectangle to thin.</param>
        /// <param name="d">The value to thin the rectangle uniformly by.</param>
        /// <returns>A thinner rectange.</returns>
        public static Rect Thin(this Rect rect, double d)
        {
            // This applies the same rule with d taken off each side, so each dimension shrinks by
            // 2*d. A negative d grows the rectangle.
            return new Rect(rect.Left + d, rect.Top + d,
                Math.Max(0, rect.Width - d * 2), Math.Max(0, rect.Height - d * 2));
        }

        /// <summary>
        /// Thickens the rectangle by the thickness.
        /// </summary>
        /// <param name="rect">The rectangle to thicken.</param>
        /// <param name="th">The thickness to thicken the rectangle by.</param>
        /// <returns>A thicker rectangle.</returns>
        public static Rect Thick(this Rect rect, Thickness th)
        {
            // This is the inverse of Thin when nothing was clamped. Thinning (10,10,100,50) by 5
            // and then thickening by 5 gives the original back. This overload does not clamp the
            // size at 0.
            return new Rect(rect.Left - th.Left, rect.Top - th.Top,
                rect.Width + th.Left + th.Right, rect.Height + th.Top + th.Bottom);
        }

        /// <summary>
        /// Thickens the rectangle by a single value.
        /// </summary>
        /// <param name="rect">The rectangle to thicken.</param>
        /// <param name="d">The value to thicken the rectangle uniformly by.</param>
        /// <returns>A thicker rectangle.</returns>
        public static Rect Thick(this Rect rect, double d)
        {
            // The clamp matters only for a negative d, which shrinks the rectangle. In that case
            // the origin still moves by -d.
            return new Rect(rect.Left - d, rect.Top - d,
                Math.Max(0, rect.Width + d * 2), Math.Max(0, rect.Height + d * 2));
        }

        /// <summary>
        /// Finds the maximum absolute difference between corresponding components of two thicknesses.
        /// </summary>
        /// <param name="one">The first thickness.</param>
        /// <param name="two">The second thickness.</param>
        /// <returns>The maximum absolute difference between corresponding components of the thicknesses.</returns>
        public static double Distance(this Thickness one, Thickness two)
        {
            // The difference is taken per side and the largest is kept. It suits an "is this
            // change big enough" check better than a sum would.
            return one.Left.Distance(two.Left).Maxv(one.Top.Distance(two.Top))
                .Maxv(one.Right.Distance(two.Right)).Maxv(one.Bottom.Distance(two.Bottom));
        }
    }
}
