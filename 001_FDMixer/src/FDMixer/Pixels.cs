/*
 * Describes a raw pixel buffer by pointer, width, height and stride in bytes, and derives further
 * views of the same memory: single fields, a row-reversed view, clamped sub-rectangles and halves.
 * Static helpers give bits per pixel, row stride and buffer size for each Format.
 */
using System;
using System.Linq;

namespace FDMixer
{
	public class Pixels
	{
		public enum Format
		{
			ARGB32 = 0,
			RGB32,
			RGB24,

			AYUV,

			YUY2,
			UYVY,

			NV12,
			YV12,
			IMC1,
			IMC3,
			IMC2,
			IMC4,
		};

		/// <summary>
		/// Bits per pixel, indexed by the numeric value of Format, so its order must match the
		/// enum's.
		/// </summary>
		static int[] pBits = new int[] { 32, 32, 24, 32, 16, 16, 12, 12, 16, 16, 12, 12 };
		static public int PixelBits(Format format)
		{
			return pBits[(int)format];
		}

		/// <summary>
		/// Formats after UYVY return w, one byte per pixel; for the others, RGB24 at width 10 gives
		/// 10 * 24 / 8 = 30 bytes.
		/// </summary>
		static public int CalcStride(int w, Format format)
		{
            if ((int)format > 5)
                return w;
			return w * PixelBits(format) / 8;
		}

		/// <summary>
		/// For example, NV12 at 1920x1080 gives 1920 * 1080 * 12 / 8 = 3110400 bytes.
		/// </summary>
		static public int CalcSize(int w, int h, Format format)
		{
			return w * h * PixelBits(format) / 8;
		}

		public IntPtr Ptr;
		public int W, H;
		public int Stride;

		static IntPtr Add(IntPtr ptr, int add)
		{ 
			return new IntPtr(ptr.ToInt64() + add); 
		}
		
		/// <summary>
		/// Clamps v into 0..max.
		/// </summary>
		static int Bnd(int v, int max) 
		{ 
			return Math.Max(0, Math.Min(max, v)); 
		}

		public Pixels(IntPtr ptr, int w, int h, int stride)
		{
			Ptr = ptr;
			W = w;
			H = h;
			Stride = stride;
		}

        /// <summary>
        /// This constructor assumes 4 bytes per pixel.
        /// </summary>
        public Pixels(IntPtr ptr, int w, int h)
        {
            Ptr = ptr;
            W = w;
            H = h;
            Stride = W * 4;
        }

		public Pixels(IntPtr ptr, int w, int h, Format format)
		{
			Ptr = ptr;
			W = w;
			H = h;
			Stride = CalcStride(W, format);
		}

        public IntPtr RowPtr(int y)
		{
			return Add(Ptr, y * Stride);
		}

        public IntPtr PixelPtr(int x, int y)
		{
			// The column offset assumes 4 bytes per pixel whatever format the buffer holds.
			return Add(Ptr, y * Stride + x * 4);
		}

		/// <summary>
		/// Takes every other row by doubling the stride and halving the height, e.g. 1080 rows
		/// become 540; LowerField starts one row further down.
		/// </summary>
		public Pixels UpperField()
		{
			return new Pixels(Ptr, W, H / 2, Stride * 2);
		}

		public Pixels LowerField()
		{
			return new Pixels(Add(Ptr, Stride), W, H / 2, Stride * 2);
		}

		public Pixels TopDown()
		{
			// Starts at the last row with a negative stride, so RowPtr(0) is the bottom row and
			// rows are visited in reverse.
			return new Pixels(Add(Ptr, Stride * (H-1)), W, H, -Stride);
		}

		/// <summary>
		/// Clamps the rectangle into the buffer: x = -5 becomes 0, and with W = 100, x = 90 and w =
		/// 20 the width becomes 10. The view keeps the parent's stride.
		/// </summary>
		public Pixels Rect(int x, int y, int w, int h)
		{
			x = Bnd(x, W);
			y = Bnd(y, H);
			w = Bnd(w, W - x);
			h = Bnd(h, H - y);
			return new Pixels(PixelPtr(x, y), w, h, Stride);
		}

		public Pixels LeftHalf()
		{
			return Rect(0, 0, W / 2, H);
		}

		public Pixels RightHalf()
		{
			// For odd widths the last column is left out: W = 5 gives x = 2, w = 2.
			return Rect(W / 2, 0, W / 2, H);
		}

		public Pixels TopHalf()
		{
			return Rect(0, 0, W, H / 2);
		}

		public Pixels BottomHalf()
		{
			return Rect(0, H / 2, W, H / 2);
		}
	}
}
