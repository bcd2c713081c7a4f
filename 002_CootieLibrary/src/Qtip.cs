/*
 * Models a swab that hangs at a fixed offset from a reticule and is in one of three states: ready,
 * attacking or recoiling, kept as two flags. The constructor puts it in the ready state and
 * subscribes to the reticule's position event, so the swab and its shadow follow every reticule
 * move. Velocity is derived from the state. The members that read the texture need LoadContent to
 * run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CootieLibrary
{
	/// <summary>
	/// <p>
	/// This is the qtip class, which is the cotton swab that will be used to pick up the cooties.
	/// </p>
	/// </summary>
	public class Qtip
	{
		public static int ATTACK_VELOCITY = 600;
		public static int RECOIL_VELOCITY = 500;
		public static int READY_VELOCITY = 0;

		public static Vector2 READY_POSITION = new Vector2(150, 150);

		public static Vector2 SHADOW_POSITION = new Vector2 (25, 250);

		public const string ASSET_NAME = "qtip";
		public const string SHADOW_ASSET_NAME = "qtip_shadow";

		// These are the texture(s)
		Texture2D texture;
		Texture2D shadowTexture;

		Vector2 position;
		Vector2 shadowPosition;

		bool isAttacking = false;
		bool isRecoiling = false;

		public Reticule reticule;


		public Qtip (Reticule reticule)
		{
			this.reticule = reticule;
			Ready ();

			reticule.PositionChangedEvent += new PositionChangedEventHandler (ReticulePositionEventHandler);
		}

		public Vector2 Position {
			get {
				return position;
			}
			set {
				position = value;
			}
		}

		public Vector2 ShadowPosition {
			get {
				return shadowPosition;
			}
			set {
				shadowPosition = value;
			}
		}

		public int Velocity {
			get {
				if (IsAttacking ()) {
					return ATTACK_VELOCITY;
				} else if (IsRecoiling ()) {
					return RECOIL_VELOCITY;
				} else {
					return READY_VELOCITY;
				}
			}
		}

		public int ShadowVelocity {
			// Scales Velocity by the ratio of the two offset lengths, about 251.2 / 212.1:
			// attacking gives 600 × 1.184 ≈ 710, recoiling about 592, and ready 0.
			get { return (int)(Velocity * SHADOW_POSITION.Length() / READY_POSITION.Length()); }
		}

		public float Rotation {
			get {
				return 0.0f;
			}
		}

		public Vector2 Origin {
			get {
				// The origin of the qtip is the origin of the reticule scaled up a little
				return this.reticule.Origin * 1.1f;
			}
		}

		public float Scale {
			get {
				return 0.6f;
			}
		}

		public float Depth {
			get {
				return 0.01f;
			}
		}

		public Rectangle Source {
			get {
				return new Rectangle (0, 0, texture.Width, texture.Height);
			}
		}

		public void LoadContent (ContentManager content)
		{
			texture = content.Load<Texture2D> (ASSET_NAME);
			shadowTexture = content.Load<Texture2D> (SHADOW_ASSET_NAME);
		}
		
		public void Update (GameTime gameTime)
		{			
		}
		
		public void Draw (SpriteBatch spriteBatch) 
		{
			spriteBatch.Draw (texture, Position, Source, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth);
		}

		public void DrawShadow (SpriteBatch spriteBatch)
		{
			// Uses the swab texture's Source rectangle and the swab's origin, with a depth of
			// 0.02, twice the swab's.
			spriteBatch.Draw (shadowTexture, ShadowPosition, Source, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth * 2f);
		}

		//
		// Methods to support the state of the qTip
		// 

		public void Attack()
		{
			// Attack and Recoil each set one flag and clear the other, so at most one is true;
			// neither method moves the swab.
			isAttacking = true;
			isRecoiling = false;
		}

		public void Recoil()
		{
			isAttacking = false;
			isRecoiling = true;
			
		}

		public void Ready()
		{
			isAttacking = false;
			isRecoiling = false;
			// The offsets are added to the reticule's current position, so the reticule must be
			// assigned before Ready runs, as it is in the constructor.
			position = this.reticule.Position + READY_POSITION;
			shadowPosition = this.reticule.Position + SHADOW_POSITION;
		}

		public Boolean IsAttacking ()
		{
			return isAttacking;
		}

		public Boolean IsRecoiling ()
		{
			return isRecoiling;
		}

		public Boolean IsReady ()
		{
			return !isAttacking && !isRecoiling;
		}

		public void ReticulePositionEventHandler(Object sender, PositionEventArgs e)
		{
			// Re-anchors both positions from reticule.Position on every move, whatever state the
			// swab is in; the position carried by the event is not read.
			position = this.reticule.Position + READY_POSITION;	
			shadowPosition = this.reticule.Position + SHADOW_POSITION;
		}
		public Rectangle getBounds() {

			// The top-left is the position less the scaled origin and the size is 0.6 of the
			// texture, so the texture must be loaded.
			return new Rectangle ((int)(Position.X - Scale * Origin.X), (int)(Position.Y - Scale * Origin.Y), (int)(Scale * texture.Width), (int)(Scale * texture.Height));
		}

		public override string ToString ()
		{
			return "Qtip [Position=" + Position.ToString() + ", Velocity=" + Velocity.ToString() + "]";
		}
		
	}
}
