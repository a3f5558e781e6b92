/*
 * Holds one ball image to place on the balls canvas: the image file and its left and top canvas
 * coordinates.
 */
using System;

namespace PlayerShotsPlugin
{
    public class BallDesc
    {
        public string ImageFileName { get; set; }

        public double Left { get; set; }
        public double Top { get; set; }

        public BallDesc(string imgFileName, double x, double y)
        {
            // A null or empty file name is rejected.
            if (string.IsNullOrEmpty(imgFileName))
                throw new ArgumentException("imgFileName");

            ImageFileName = imgFileName;
            Left = x;
            Top = y;
        }
    }
}
