/*
 * Maps court coordinates to screen pixels inside a four-cornered court outline, which may be a
 * perspective trapezoid rather than a rectangle. Initialize must run first: it stores the corners,
 * the screen length per court unit along each edge, and each edge's unit direction.
 * TranslateCoordinates draws a line between the left and right edges at the court y and a line
 * between the top and bottom edges at the court x, and returns their crossing. It then subtracts
 * the ball offset.
 */
using System;
using System.Windows;

namespace PlayerShotsPlugin
{
    class CoordinatesTranslator
    {
        private Vector _ul;
        private Vector _ur;
        private Vector _dl;
        private Vector _dr;

        private Vector _uxNorm;
        private Vector _dxNorm;
        private Vector _lyNorm;
        private Vector _ryNorm;

        private double _cw;
        private double _ch;

        private double _ballDx;
        private double _ballDy;

        private double _k0;
        private double _k1;
        private double _k2;
        private double _k3;

        public void Initialize(int courtWidth, int courtHeight,
            Vector ul, Vector ur, Vector dl, Vector dr, double ballDx, double ballDy)
        {
            _cw = courtWidth;
            _ch = courtHeight;

            _ul = ul;
            _ur = ur;
            _dl = dl;
            _dr = dr;

            _ballDx = ballDx;
            _ballDy = ballDy;

            // Each k is the screen length per court unit along one edge: k0 is the top edge, k1
            // the right, k2 the bottom and k3 the left.
            _k0 = (_ur - _ul).Length / _cw;
            _k1 = (_dr - _ur).Length / _ch;
            _k2 = (_dr - _dl).Length / _cw;
            _k3 = (_dl - _ul).Length / _ch;

            _uxNorm = _ur - _ul;
            _uxNorm.Normalize();
            _dxNorm = _dr - _dl;
            _dxNorm.Normalize();
            _lyNorm = _dl - _ul;
            _lyNorm.Normalize();
            _ryNorm = _dr - _ur;
            _ryNorm.Normalize();
        }

        public void TranslateCoordinates(double x, double y, out double screenX, out double screenY)
        {
            // Example: corners (0,0), (100,0), (0,50) and (100,50) with a 10 by 5 court give every
            // k as 10. For x=3 and y=2, row1 runs from (0,20) to (100,20) and row2 runs from
            // (30,0) to (30,50).
            Vector row1LeftPoint = _ul + _lyNorm * _k3 * y;
            Vector row1RightPoint = _ur + _ryNorm * _k1 * y;

            Vector row2LeftPoint = _ul + _uxNorm * _k0 * x;
            Vector row2RightPoint = _dl + _dxNorm * _k2 * x;

            Vector row1Vector = row1RightPoint - row1LeftPoint;
            Vector row2Vector = row2LeftPoint - row1LeftPoint;
            Vector row3Vector = row2RightPoint - row1LeftPoint;

            // The two cross products are proportional to the distances of row2's top and bottom
            // points from row1. In the example they are 2000 and 3000.
            double row2SqArea = Math.Abs(Vector.CrossProduct(row1Vector, row2Vector));
            double row3SqArea = Math.Abs(Vector.CrossProduct(row1Vector, row3Vector));

            // The crossing lies at fraction top/(top+bottom) down row2. In the example that is
            // 0.4, which gives (30,20).
            Vector pointOnRow2 = row2LeftPoint + (row2RightPoint - row2LeftPoint)*(row2SqArea/(row2SqArea + row3SqArea));

            screenX = pointOnRow2.X - _ballDx;
            screenY = pointOnRow2.Y - _ballDy;
        }
    }
}
