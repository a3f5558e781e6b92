using System;
using System.Windows;

namespace EvveVex
{
    public static class SizeExtensions
    {

        /// <summary>
        /// Adds dimensions to a size.
        /// </summary>
        /// <param name="value">The size to expand.</param>
        /// <param name="dx">The horizontal value to expand the <paramref name="value"/> by.</param>
        /// <param name="dy">The vertical value to expand the <paramref name="value"/> by.</param>
        /// <returns>The enlarged size.</returns>
        public static Size Add(this Size value, double dx, double dy)
        {
            // Negative dx or dy shrink the size. The result is clamped at 0 because Size does not
            // accept negative dimensions. Example: (10,20).Add(-15,5) gives (0,25).
            return new Size((value.Width + dx).Maxv(0d), (value.Height + dy).Maxv(0d));
        }

        /// <summary>
        /// Combines two sizes, taking the maximum of the components.
        /// Useful for calculating sizes of auto-size containers, i.e. based on the sizes of the children.
        /// </summary>
        /// <remarks>
        /// If one size contains infinity for any of its components, the other's corresponding
        /// components gets ignored and the non-infinite value taken. 
        /// If both sizes contain infinities for both components, then the maximum of the two infinities is taken.
        /// </remarks>
        /// <param name="one">First size to combine.</param>
        /// <param name="two">Second size to combine.</param>
        /// <returns>The combined size, with components being maximum from <paramref name="one"/> and <paramref name="two"/>.</returns>
        public static Size Maxv(this Size one, Size two)
        {
            // Each component is combined on its own, so the result can mix a width from one size
            // with a height from the other.
            return new Size(one.Width.Maxv(two.Width), one.Height.Maxv(two.Height));
        }

        /// <summary>
        /// Combines two sizes, taking the minimum of the components.
        /// Useful for calculating sizes of auto-size containers, i.e. based on the sizes of the children.
        /// 
        /// If one size contains infinity for any of its components, the other's corresponding
        /// components gets ignored and the non-infinite value taken. 
        /// If both sizes contain infinities for both components, then the minimum of the two infinities is taken.
        /// </summary>
        /// <param name="one">First size to combine.</param>
        /// <param name="two">Second size to combine.</param>
        /// <returns>The combined size, with components being minimum from <paramref name="one"/> and <paramref name="two"/>.</returns>
        public static Size Minv(this Size one, Size two)
        {
            // The result is per component, like Maxv. For (100,20) and (50,80) it gives (50,20).
            return new Size(one.Width.Minv(two.Width), one.Height.Minv(two.Height));
        }

        /// <summary>
        /// Compares two sizes.
        /// </summary>
        /// <param name="one">First size to compare.</param>
        /// <param name="two">Second size to compare.</param>
        /// <returns>True, if both components of <paramref name="one"/> are less than <paramref name="two"/>. False otherwise.</returns>
        public static bool Lt(this Size one, Size two)
        {
            // The check is per component and is not a total ordering. For (1,5) and (2,3), both Lt
            // and Gt are false.
            return one.Width < two.Width && one.Height < two.Height;
        }

        /// <summary>
        /// Compares two sizes.
        /// </summary>
        /// <param name="one">First size to compare.</param>
        /// <param name="two">Second size to compare.</param>
        /// <returns>True, if both components of <paramref name="one"/> are less or equal to <paramref name="two"/>. False otherwise.</returns>
        public static bool LtE(this Size one, Size two)
        {
            // Both dimensions must satisfy <=, so LtE is not simply Lt or equal sizes.
            return one.Width <= two.Width && one.Height <= two.Height;
        }

        /// <summary>
        /// Compares two sizes.
        /// </summary>
        /// <param name="one">First size to compare.</param>
        /// <param name="two">Second size to compare.</param>
        /// <returns>True, if both components of <paramref name="one"/> are greater than <paramref name="two"/>. False otherwise.</returns>
        public static bool Gt(this Size one, Size two)
        {
            // This holds only when both dimensions are strictly larger.
            return one.Width > two.Width && one.Height > two.Height;
        }

        /// <summary>
        /// Compares two sizes.
        /// </summary>
        /// <param name="one">First size to compare.</param>
        /// <param name="two">Second size to compare.</param>
        /// <returns>True, if both components of <paramref name="one"/> are greater or equal to <paramref name="two"/>. False otherwise.</returns>
        public static bool GtE(this Size one, Size two)
        {
            // Both dimensions must satisfy >=. A size that is larger in one direction only fails.
            return one.Width >= two.Width && one.Height >= two.Height;
        }


        /// <summary>
        /// Finds whether any (one or both) components of the <see cref="Size"/> are <see cref="double.PositiveInfinity"/>.
        /// </summary>
        /// <param name="value">The size to check.</param>
        /// <returns>True, if at least one of its components are infinity. False otherwise.</returns>
        public static bool HasInfinity(this Size value)
        {
            // double.IsInfinity is also true for negative infinity, not only for positive
            // infinity.
            return double.IsInfinity(value.Width) || double.IsInfinity(value.Height);
        }

        /// <summary>
        /// Finds whether all (any and all) components of the <see cref="Size"/> are <see cref="double.PositiveInfinity"/>.
        /// </summary>
        /// <param name="value">The size to check.</param>
        /// <returns>True, if all of its components are infinity. False otherwise.</returns>
        public static bool IsInfinity(this Size value)
        {
            // This requires both dimensions to be infinite, whereas HasInfinity needs only one.
            return double.IsInfinity(value.Width) && double.IsInfinity(value.Height);
        }

        /// <summary>
        /// Gets the dimension of the <see cref="Size"/> which is smaller; e.g. width of (400, 150) is 150.
        /// </summary>
        /// <param name="value">The size of which to get the minimum dimension.</param>
        /// <returns>The dimension of the size which is smaller.</returns>
        public static double MinDimension(this Size value)
        {
            // The dimensions are compared without regard to which is the width, so (400,150) gives
            // 150.
            return Math.Min(value.Width, value.Height);
        }

        /// <summary>
        /// Gets the dimension of the <see cref="Size"/> which is greater; e.g. height of (400, 150) is 400.
        /// </summary>
        /// <param name="value">The size of which to get the maximum dimension.</param>
        /// <returns>The dimension of the size which is greater.</returns>
        public static double MaxDimension(this Size value)
        {
            return Math.Max(value.Width, value.Height);
        }

        /// <summary>
        /// Finds the maximum absolute difference between corresponding components of two sizes.
        /// </summary>
        /// <param name="one">The first size.</param>
        /// <param name="two">The second size.</param>
        /// <returns>The maximum absolute difference between corresponding components of the sizes.</returns>
        public static double Distance(this Size one, Size two)
        {
            // Only the larger of the two per-dimension differences is returned.
            return one.Width.Distance(two.Width).Maxv(one.Height.Distance(two.Height));
        }
    }
}
