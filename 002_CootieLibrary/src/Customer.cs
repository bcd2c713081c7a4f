/*
 * Holds one customer picture: a texture, a bruise texture, a template list of cooties, an outline
 * polygon with zones, and boundary segments built from that outline. Subclass constructors set
 * these values, and setting Perimeter also fills Bounds. Initialize works on fresh copies of the
 * template cooties, loads the textures and each copy's and boundary's content, then gives every
 * copy a random tweak. Drawing and GetBounds read the texture, so they only work after Initialize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CootieLibrary
{
	public class Customer
	{
		ContentManager content;
		Texture2D texture;
		Texture2D bruiseTexture;
		List<Cootie> cooties;
		/// <summary>
		/// Working copies built by CopyCooties; Initialize and LoadContent act on these, leaving
		/// the Cooties template unchanged.
		/// </summary>
		List<Cootie> copycooties;
		
		
		Polygon perimeter;
		Polygon[] zones;
		Boundary[] bounds;
		

		private String assetName;
		private String bruiseAssetName;

		private int fee;
		private int bonus;

		private Vector2 centerPoint;



		public Customer ()
		{

		}

		public String AssetName {
			get {
				return assetName;
			}
			set {
				assetName = value;
			}
		}

		public String BruiseAssetName
		{
			get {
				return bruiseAssetName;
			}
			set {
				bruiseAssetName = value;
			}
		}

		public int Fee {
			get {
				return fee;
			}
			set {
				fee = value;
			}
		}

		public int Bonus {
			get {
				return bonus;
			}
			set {
				bonus = value;
			}
		}

		public Vector2 CenterPoint {
			get {
				return centerPoint;
			}
			set {
				centerPoint = value;
			}
		}

		public List<Cootie> Cooties {
			get {
				return this.cooties;
			}
			set {
				cooties = value;
			}
		}

		public Polygon Perimeter {
			get {
				return perimeter;
			}
			set {
                perimeter = value;

                // Create the boundary list of things
                bounds = new Boundary[perimeter.Points.Length];
                // One boundary is built per point, joining each point to the next, and the modulo
                // wraps the last index back to 0: with points A, B and C the segments are A-B, B-C
                // and C-A. Points[0] is read first, so the polygon needs at least one point.
                Vector2 p1 = perimeter.Points[0];
                Vector2 p2;
                for(int i = 1; i <= perimeter.Points.Length; i++)
                {
                    p2 = perimeter.Points[i % perimeter.Points.Length];
                    bounds [i-1] = new Boundary (p1, p2);
                    p1 = p2;
                }
			}
		}

		public Polygon[] Zones {
			get {
				return zones;
			}
			set {
				zones = value;
			}
		}

		public Boundary[] Bounds {
			get {
				return bounds;
			}
		}

		public Vector2 Position {
			get {
				return new Vector2 (0, 0);
			}
		}

		public float Rotation {
			get {
				return 0.0f;
			}
		}

		public Vector2 Origin {
			get {
				return new Vector2 (0, 0);
			}
		}

		public float Scale {
			get {
				return 1.0f;
			}
		}

		public float Depth {
			get {
				return 1.0f;
			}
		}

		public Rectangle Source {
			get {
				return new Rectangle (0, 0, texture.Width, texture.Height);
			}
		}

		/// <summary>
		/// Builds a new Cootie for each template, copying health, dead flag, position and velocity,
		/// so every Initialize call starts again from the template state.
		/// </summary>
		public void CopyCooties () {
		
			// Copy in any cooties, which requires explicitly copying everything 
			copycooties = new List<Cootie>(cooties.Count);
			foreach (Cootie c in cooties) {
					
				Cootie nc = new Cootie ();
				nc.Health = c.Health;
				nc.Dead = c.Dead;
				nc.Position = c.Position;
				nc.Velocity = c.Velocity;
						
				copycooties.Add (nc);
			}
		}

		public void Initialize (Game game)
		{

			CopyCooties ();

			// The content manager is created only once and is reused across repeated Initialize
			// calls.
			if (content == null) {
				content = new ContentManager (game.Services, "Content");
			}
			LoadContent ();
			
			// Now fix up the various cootie things
			foreach (Cootie copycootie in copycooties) {
				copycootie.Initialize ();
			}
			
			// I want to give the cooties some random velocity to start them off from being standing still
			Random r = new Random();
			foreach (Cootie copycootie in copycooties) {
				double angle = r.NextDouble();
				copycootie.Tweak(angle);
			}
		}

		public void LoadContent ()
		{
			texture = content.Load<Texture2D> (AssetName);
			bruiseTexture = content.Load<Texture2D> (BruiseAssetName);

			// Load the cooties
			foreach (Cootie copycootie in copycooties)
			{
				copycootie.LoadContent(content);
			}

			// And all the boundaries
			foreach(Boundary bound in bounds)
			{
				// Bounds is set only by the Perimeter setter, so a perimeter must be assigned
				// before this loop runs.
				bound.LoadContent(content);
			}

		}

		public void UnloadContent ()
		{
			// Unloads everything loaded through this one content manager, including what the
			// cooties and boundaries loaded with it.
			content.Unload ();
		}

		public void Update (GameTime gameTime)
		{
		}
		
		public void Draw (SpriteBatch spriteBatch) 
		{
			spriteBatch.Draw (texture, Position, Source, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth);
		}

		public List<Cootie> GetCopyCooties()
		{
			return copycooties;
		}

		public Texture2D GetBruiseTexture()
		{
			return bruiseTexture;
		}

		public Rectangle GetBounds() {

			// Position and origin are fixed at zero and scale at 1, so this is (0, 0, texture
			// width, texture height).
			return new Rectangle ((int)(Position.X - Scale * Origin.X), (int)(Position.Y - Scale * Origin.Y), (int)(Scale * texture.Width), (int)(Scale * texture.Height));
		}


		public override string ToString ()
		{
			return string.Format ("Customer [AssetName={0}, Fee={1}, Bonus={2}]", AssetName, Fee, Bonus);
		}

	}
}
