using Microsoft.Xna.Framework;

namespace CootieLibrary
{
	public class ScoobyDoo : Customer 
	{
		public ScoobyDoo ()
		{
			AssetName = "ScoobyDoo";
			BruiseAssetName = "dark_bruise";
			
			Fee = 200;
			Bonus = 200;
			
			// The center point is the point at which the bug is guaranteed to be visited
			// whereas Garfield would actually like everyone to be visited everywhere within its perimeter.
			// I am using it for gross movement of bugs between zones.
			CenterPoint = new Vector2(844, 868);
			
			// Do the cooties
			Cooties = new System.Collections.Generic.List< Cootie>();
			// Starting spots; each copy gets a random push in Initialize.
			Cooties.Add (new Cootie(new Vector2(1045, 398)));
			Cooties.Add (new Cootie(new Vector2(1161, 635)));
			
			
			// Do the perimeter
			Vector2[] points = { 
				new Vector2(541,612), // left ear outer
				new Vector2(584,443), // left ear inner
				new Vector2(598,265), // left head corner
				new Vector2(745,263), 
				new Vector2(884,213), // middle head corner
				new Vector2(1010,228),
				new Vector2(1189,205), // right head corner
				new Vector2(1233,400), // right ear inner
				new Vector2(1349,694), // right ear outer
				new Vector2(1386,1011), // right side
				new Vector2(1319,1567), // right foot outer
				new Vector2(1171,1678), 
				new Vector2(985,1768), // right foot corner
				new Vector2(809,1810), // right foot corner
				new Vector2(636,1795),
				new Vector2(548,1731), // left foot corner
				new Vector2(631,1493), // left foot middle
				new Vector2(726,1278), // left foot outer
				new Vector2(699,1198),
				new Vector2(717,1107),
				new Vector2(619,1072),
				new Vector2(526,1102),
				new Vector2(427,1064),
				new Vector2(288,986), 
				new Vector2(243,915),
				new Vector2(254,841), // left side
				new Vector2(307,757),
				new Vector2(423,664)
			};
			// No zones are set, so Zones stays null for this patient.
			Perimeter = new Polygon (points);
		}
	}
}
