/*
 * Mutable two-dimensional coordinate of doubles whose + and - operators return a new point built
 * from component-wise sums or differences.
 */
namespace Miratix.Kernel.Geometry
{
	/// <summary>
	/// Cordenada 
	/// </summary>
	public class Point
	{
		public double X;
		public double Y;

		public Point()
		{
		}

		public Point(double x, double y)
		{
			this.X = x;
			this.Y = y;
		}

		public static Point operator +(Point a, Point b) {
			return new Point(a.X + b.X, a.Y + b.Y);
		}
		public static Point operator -(Point a, Point b) {
			return new Point(a.X - b.X, a.Y - b.Y);
		}
	}
}
