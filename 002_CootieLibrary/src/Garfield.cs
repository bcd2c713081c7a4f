using Microsoft.Xna.Framework;

namespace CootieLibrary
{
	public class Garfield : Customer
	{
		public Garfield () : base()
		{
			AssetName = "Garfield";
			BruiseAssetName = "light_bruise";
			
			Fee = 100;
			Bonus = 100;
			
			// The center point is the point at which the bug is guaranteed to be visited
			// whereas Garfield would actually like everyone to be visited everywhere within its perimeter.
			// I am using it for gross movement of bugs between zones.
			CenterPoint = new Vector2(1048, 1066);
			
			// Do the cooties
			Cooties = new System.Collections.Generic.List< Cootie>();
			// Starting spots; each copy gets a random push in Initialize.
			Cooties.Add (new Cootie(new Vector2(521, 1029)));
			Cooties.Add (new Cootie(new Vector2(623, 1328)));
			
			
			// Do the perimeter
			Vector2[] points = { 
				new Vector2(629,557),
				new Vector2(519,417),
				new Vector2(535,302),
				new Vector2(631,214),
				new Vector2(785,193),
				new Vector2(906,237),
				new Vector2(961,182),
				new Vector2(1046,150),
				new Vector2(1195,128),
				new Vector2(1348,182),
				new Vector2(1458,284),
				new Vector2(1534,433),
				new Vector2(1640,516),
				new Vector2(1738,640),
				new Vector2(1822,809),
				new Vector2(1862,984),
				new Vector2(1852,1172),
				new Vector2(1766,1335),
				new Vector2(1653,1439),
				new Vector2(1496,1527),
				new Vector2(1349,1549),
				new Vector2(1103,1533),
				new Vector2(1043,1455),
				new Vector2(923,1449),
				new Vector2(857,1474),
				new Vector2(780,1482),
				new Vector2(726,1522),
				new Vector2(564,1495),
				new Vector2(508,1414),
				new Vector2(437,1378),
				new Vector2(368,1204),
				new Vector2(364,1047),
				new Vector2(410,873),
				new Vector2(501,695)
			};
			// Setting Perimeter also builds the Bounds edges, one per point, closed back to the
			// first point.
			Perimeter = new Polygon (points);
			
			// Do the zones

			Zones = new Polygon[1];
			Vector2[] zone = {
				new Vector2(592,1095),
				new Vector2(879,1109),
				new Vector2(1140,1077),
				new Vector2(1395,1003),
				new Vector2(1351,1093),
				new Vector2(1261,1190),
				new Vector2(1149,1240),
				new Vector2(1032,1239),
				new Vector2(959,1187),
				new Vector2(845,1196),
				new Vector2(785,1249),
				new Vector2(720,1234),
				new Vector2(637,1167)
			};
			Zones[0] = new Polygon (zone);
		
		}
	}
}
