/*
 * Plane geometry helpers that find a triangle's centroid and circumcentre. Each one intersects two
 * lines written as a slope plus a point. A vertical line keeps slope 0 and is handled by explicit
 * checks before the general intersection formula.
 */
using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;


namespace Miratix.Kernel.Geometry
{
    public class Triangle
    {
		/// <summary>
		/// Intersects the median from C (through the midpoint of AB) with the median from B
		/// (through the midpoint of AC). Example: a(0,0), b(4,0) and c(0,4) give slopes -2 and
		/// -0.5, and the result is (4/3, 4/3).
		/// </summary>
		public static Point CalcularBaricentro(Point a, Point b, Point c)
        {
            Point mPointMidAB = new Point((a.X + b.X)/2, (a.Y + b.Y)/2);
            Point mPointMidAC = new Point((a.X + c.X)/2, (a.Y + c.Y)/2);
            double mfSlopeC = 0;

            if ((c.X - mPointMidAB.X) != 0)
                mfSlopeC = (c.Y - mPointMidAB.Y)/(c.X - mPointMidAB.X);

            double mfSlopeB = 0;
            if ((b.X - mPointMidAC.X) != 0)
                mfSlopeB = (b.Y - mPointMidAC.Y)/(b.X - mPointMidAC.X);

            // A vertical median from C fixes x = c.X; y then comes from the median from B.
            if ((c.X - mPointMidAB.X) == 0)
                return new Point(c.X, mfSlopeB*(c.X - mPointMidAC.X) + mPointMidAC.Y);
            if ((b.X - mPointMidAC.X) == 0)
                return new Point(b.X, mfSlopeC*(b.X - mPointMidAB.X) + mPointMidAB.Y);

            // The result is X = (bC − bB)/(mB − mC), where each b is that line's intercept.
            // Collinear points give equal slopes, a zero divisor and an infinite or NaN result.
            double mfCentroidX = (-mfSlopeC*mPointMidAB.X + mPointMidAB.Y - (-mfSlopeB*mPointMidAC.X + mPointMidAC.Y))/(-mfSlopeC + mfSlopeB);
            double mfCentroidY = (-mfSlopeC*(-mfSlopeB*mPointMidAC.X + mPointMidAC.Y) + mfSlopeB*(-mfSlopeC*mPointMidAB.X + mPointMidAB.Y))/(-mfSlopeC + mfSlopeB);

            return new Point(mfCentroidX,mfCentroidY);
        }

        /// <summary>
        /// Intersects the perpendicular bisectors of AB and AC. Example: a(0,0), b(4,0), c(0,4): AB
        /// is horizontal, so x = 2, and the AC bisector has slope 0 through (0,2), giving (2,2).
        /// </summary>
        public static Point CalcularCircuncentro(Point a, Point b, Point c)
        {
            Point mPointMidAB = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            Point mPointMidAC = new Point((a.X + c.X) / 2, (a.Y + c.Y) / 2);

            double mfSlopeAB = 0;
            if ((a.X - b.X) != 0)
                mfSlopeAB = (a.Y - b.Y) / (a.X - b.X);

            double mfSlopeAC = 0;
            if ((a.X - c.X) != 0)
                mfSlopeAC = (a.Y - c.Y) / (a.X - c.X);

            double mfPerpendicularMidSlopeAB = 0;
            // A vertical side keeps slope 0 here, which is exactly the horizontal bisector it
            // needs.
            if (mfSlopeAB != 0)
                mfPerpendicularMidSlopeAB = -1 / mfSlopeAB;

            double mfPerpendicularMidSlopeAC = 0;
            if (mfSlopeAC != 0)
                mfPerpendicularMidSlopeAC = -1 / mfSlopeAC;

            // A horizontal side has a vertical bisector, so x is that side's midpoint and y comes
            // from the other bisector.
            if ((a.Y - b.Y) == 0)
                return new Point(mPointMidAB.X, mfPerpendicularMidSlopeAC*(mPointMidAB.X - mPointMidAC.X) + mPointMidAC.Y);
            if ((a.Y - c.Y) == 0)
                return new Point(mPointMidAC.X, mfPerpendicularMidSlopeAB*(mPointMidAC.X - mPointMidAB.X) + mPointMidAB.Y);

            double mX = (-mfPerpendicularMidSlopeAB*mPointMidAB.X + mPointMidAB.Y - (-mfPerpendicularMidSlopeAC*mPointMidAC.X + mPointMidAC.Y))/(-mfPerpendicularMidSlopeAB + mfPerpendicularMidSlopeAC);
            double mY = (-mfPerpendicularMidSlopeAB*(-mfPerpendicularMidSlopeAC*mPointMidAC.X + mPointMidAC.Y) + mfPerpendicularMidSlopeAC*(-mfPerpendicularMidSlopeAB*mPointMidAB.X + mPointMidAB.Y))/(-mfPerpendicularMidSlopeAB + mfPerpendicularMidSlopeAC);

            return new Point(mX,mY);
        }
    }
}
