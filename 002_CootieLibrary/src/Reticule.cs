/*
 * Holds a cursor position and raises PositionChangedEvent after every change made through the
 * Position setter or the Move and Set methods, which is how a Qtip follows it. Origin, Source,
 * Draw and getBounds read the texture, so LoadContent must run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CootieLibrary
{
	public class Reticule
	{
		private Texture2D myTexture;
		protected Vector2 position;

		public event PositionChangedEventHandler PositionChangedEvent;

		public Reticule ()
		{
			// This goes through the setter, but nothing can be subscribed yet, so the raised event
			// reaches no handler.
			Position = new Vector2(200, 100);
		}
			
		public Reticule (Vector2 position)
		{
			Position = position;
		}

		public Vector2 Position 
		{
			get { return position; }
			set
			{
				position = value;
				RaisePositionChangedEvent();
			}
		}

		public float Rotation
		{
			get {
				return 0.0f;

			}
		}

		public Vector2 Origin
		{
			get {
				return new Vector2 (myTexture.Width/2, myTexture.Height/2);
			}
		}

		public float Scale
		{
			get {
				return 0.5f;
			}
		}

		public float Depth
		{
			get {
				return 0.1f;
			}
		}

		public Rectangle Source 
		{
			get 
			{
				return new Rectangle(0, 0, myTexture.Width, myTexture.Height);
			}
		}

		public void LoadContent(ContentManager content) 
		{
			myTexture = content.Load<Texture2D>("reticule");
		}
		
		public void Update(GameTime gameTime) 
		{			
		}
		
		public void Draw(SpriteBatch spriteBatch) 
		{
			spriteBatch.Draw (myTexture, Position, Source, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth);
		}
		
		public void Move (Vector2 value)
		{
			position += value;
			RaisePositionChangedEvent ();
		}
		
		public void MoveX (Single value)
		{
			// The field is changed directly because a component of a struct returned by a property
			// getter cannot be assigned.
			position.X += value;
			RaisePositionChangedEvent ();
		}
		
		public void MoveY (Single value)
		{
			position.Y += value;
			RaisePositionChangedEvent ();
		}
		
		public void SetX (Single value)
		{
			position.X = value;
			RaisePositionChangedEvent ();
		}
		
		public void SetY (Single value)
		{
			position.Y = value;
			RaisePositionChangedEvent ();
		}
		
		protected virtual void RaisePositionChangedEvent()
		{
			// With no subscribers the event delegate is null, hence the check.
			if (PositionChangedEvent != null) {
				PositionChangedEvent (this, new PositionEventArgs (position));
			}
		}

		public Rectangle getBounds() {
			
			// The box is centred on the position: a 64×64 texture at (200, 100) has origin (32,
			// 32), so at scale 0.5 this gives (184, 84, 32, 32).
			return new Rectangle ((int)(Position.X - Scale * Origin.X), (int)(Position.Y - Scale * Origin.Y), (int)(Scale * myTexture.Width), (int)(Scale * myTexture.Height));
		}

		public override string ToString ()
		{
			return "Reticule [Position=" + Position.ToString() + "]";
		}

	}
}
