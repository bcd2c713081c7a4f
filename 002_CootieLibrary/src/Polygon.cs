using System;
using Microsoft.Xna.Framework;

namespace CootieLibrary
{
	/// <summary>
	/// <p>
	/// A Polygon is a collection of points, plus a check method to ensure that a given point is contained in the overall
	/// sphere of the Polygon.
	/// </p>
	/// </summary>
	public class Polygon
	{
		private Vector2[] points;
		private Rectangle bounds;

		
		public Polygon ()
		{
		}

		public Polygon (Vector2[] points)
		{
			this.points = points;
			// Bounds are cached; replacing Points recomputes them, but editing the array in place
			// does not.
			calculateBounds ();
		}

		public Vector2[] Points {
			get {
				return this.points;
			}
			set {
				this.points = value;
				calculateBounds ();
			}
		}

		protected void calculateBounds()
		{
			int minx = Int32.MaxValue;
			int miny = Int32.MaxValue;
			int maxx = Int32.MinValue;
			int maxy = Int32.MinValue;
			
			for (int i=0; i < points.Length; i++) {
				
				int x = (int)points[i].X;
				minx = Math.Min (minx, x);
				maxx = Math.Max (maxx, x);
				
				int y = (int)points[i].Y;
				miny = Math.Min (miny, y);
				maxy = Math.Max (maxy, y);
			}
			
			// Coordinates are cut to ints, so width and height can be a pixel short of the float
			// extent.
			bounds = new Rectangle (minx, miny, maxx - minx, maxy - miny);
		}

		public Rectangle GetBounds() {
			return bounds; 
		}

		
		public bool Contains( Vector2 p )
		{

			// Fewer than three points cannot enclose an area.
			if (points == null || points.Length <=2) {
								return false;
			}

			// Quick reject using the cached box before counting crossings.
			if (!GetBounds().Contains((int)p.X, (int)p.Y)) {

				return false; // I don't feel like doing what I think is a bunch of math
			}

			int count = 0;

			Vector2 p1 = points[0];
			// The same closing wrap as the boundary edges: the last point joins point 0.
			for(int i = 1; i <= points.Length; i++) {
				Vector2 p2 = points[i%points.Length];

				// Figure out if we even can check this line segment
				if( p.Y > Math.Min(p1.Y, p2.Y) )
				{
					if( p.Y <= Math.Max(p1.Y, p2.Y) )
					{
						 if( p.X <= Math.Max(p1.X, p2.X) )
						 {
							// At this point, we are somewhere in the vicinity of the LineSegment defined
							// by those two points

							if (p1.Y == p2.Y) {
								// Horizontal edges are skipped; the y tests above already drop
								// them.
								continue;
							}

							// Slope == ((y2-y1) / (x2-x1))
							// (y-y1) = slope(x-x1)
							// y = slope(x-x1) + y1
							// y = (y2-y1)/(x2-x1) * (x-x1) + y1
							// x = (y-y1)*(x2-x1)/(y2-y1) + x1

							double x_crossing = (p.Y-p1.Y) * (p2.X-p1.X) / (p2.Y-p1.Y) + p1.X;

							// Now see if the x_crossing is on the LEFT of the p.y.  I can't exactly see why we are doing
							// this; but I guess the idea is that if you draw a horizontal line through point p and extend
							// it both ways until it leaves the Screen/Plane/Polygon, then every time you go in and out
							// of the polygon, you cross the line.  After an EVEN number of crossings, you are back outside
							// the polygon;  after an ODD number of crossings, you are INSIDE the polygon.

							if (p1.X == p2.X || p.X <= x_crossing) {
								count++;
							}

						}
					}

				}

				p1 = p2; // for the next iteration
			}

			if (count % 2 == 0) {
				return false;
			}

			// polygon contains the given point
			return true;
		}

		public override string ToString ()
		{

			if (points == null || points.Length <=2) {
				return "Polygon [points = [ null ]]";
			}

			String str = "Polygon [points = [";
			foreach (Vector2 point in points) {
				str = str + "[" + point.ToString() + "]";
			}
			str = str + "]";
	
			return str;
		}
	}
}
