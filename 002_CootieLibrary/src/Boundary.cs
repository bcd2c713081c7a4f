/*
 * Models a straight wall from BeginPt to EndPt and draws it by stretching one 10-by-10 tile of a
 * loaded texture along that segment. Draw passes Position, Source, Rotation, Origin, Scale and
 * Depth to a single SpriteBatch call, so LoadContent must run first to set the texture. Normal
 * gives the wall's unit perpendicular, and Update does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CootieLibrary
{
    public class Boundary
    {
        // attributes
        private Texture2D myTexture;


        // constructors
        public Boundary(Vector2 beginPt, Vector2 endPt)
        {
            BeginPt = beginPt;
            EndPt = endPt;
        }


        // getters and setters

        public Vector2 BeginPt { get; set; }

        public Vector2 EndPt { get; set; }

        public Vector2 Position
        {
            get { return BeginPt; }
        }

        public Vector2 Direction
        {
            get { return EndPt - BeginPt; }
        }

        public float Length
        {
            get { return Direction.Length(); }
        }

        public float Rotation
        {
            get
            {
                // A vertical wall divides by zero here; Atan of infinity gives a quarter turn, which
                // the last branch takes back to none (downwards) or a half turn (upwards).
                float rotation = (float)Math.Atan((EndPt.Y - BeginPt.Y) / (EndPt.X - BeginPt.X));
                // Adding three quarters of a turn swings the tile's downward axis onto Direction:
                // a wall from (0,0) to (10,0) gets Atan 0 plus 3π/2, which points the stretched
                // side to the right.
                if (EndPt.X - BeginPt.X > 0)
                    rotation += 3 * (float)Math.PI / 2;
                else if (EndPt.X - BeginPt.X < 0)
                    rotation += (float)Math.PI / 2;
                else
                    rotation -= (float)Math.PI / 2;
                return rotation;
            }
        }

        public Vector2 Origin
        {
            // A zero origin pins the tile's corner to BeginPt, so the tile stretches from there.
            get { return new Vector2(0f, 0f); }
        }

        public Vector2 Scale
        {
            // The tile is 10 pixels tall, so a 200-pixel wall scales it by 20 vertically while it
            // stays 10 pixels wide.
            get { return new Vector2(1f, Length / 10); }
        }

        public float Depth
        {
            get { return 0.9f; }
        }

        public Rectangle Source
        {
            get { return new Rectangle(0, 0, 10, 10); }
        }

        public Vector2 Normal
        {
            get
            {
                Matrix rotate90 = Matrix.CreateRotationZ((float)Math.PI / 2);
                // A quarter turn of (10, 0) gives (0, 10), which normalizes to (0, 1).
                Vector2 normal = Vector2.Transform(Direction, rotate90);
                normal.Normalize();
                return normal;
            }
        }


        public void LoadContent(ContentManager content)
        {
            myTexture = content.Load<Texture2D>("brown_texture");
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(myTexture, Position, Source, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth);
        }

        public override string ToString()
        {
            return "Boundary [BeginPt=" + BeginPt.ToString() +
                    ", EndPt=" + EndPt.ToString() +
                    ", Rotation=" + Rotation * 180 / Math.PI +
                    ", Normal=" + Normal.ToString() + "]";
        }




    }
}
