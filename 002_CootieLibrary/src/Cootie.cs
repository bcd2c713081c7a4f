using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace CootieLibrary
{
    /// <summary>
    /// Sprite with a horizontal strip of animation frames, walking until damaged, limping at half
    /// health or less and playing the crush strip once health reaches zero.
    /// </summary>
    public class Cootie
    {

        // CONSTANTS
        public static int FRAMES_IN_TEXTURE = 14;
        public static int FRAMES_PER_SECOND = 21;
        public static Color SHADOW_COLOR = new Color(60, 60, 60);
        public const string WALK_ASSET_NAME = "cootie_walk";
        public const string LIMP_ASSET_NAME = "cootie_limp";
        public const string CRUSH_ASSET_NAME = "cootie_crush";

        // attributes
        private Texture2D texture, walkTexture, limpTexture, crushTexture;
        private int frame;
        private int counter;
        private bool cw;
        private bool isLastFrame;
        private float elapsedLastFrame;

        private Vector2 velocity;
        private float rotation;
        // One generator for all cooties, so bugs jittering in the same frame draw different values.
        private static Random random = new Random();


        // constructors
        public Cootie()
        {
            Health = 100;
            Dead = false;
            Position = new Vector2(1000f, 1000f);
            Velocity = new Vector2(50, 50);
            Initialize();
        }

        public Cootie(Vector2 position)
        {
            Health = 100;
            Dead = false;
            Position = position;
            Velocity = new Vector2(50, 50);
            Initialize();
        }

        public Cootie(int health, Vector2 position)
        {
            Health = health;
            Dead = false;
            Position = position;
            Velocity = new Vector2(50, 50);
            Initialize();
        }

        public void Initialize()
        {
            // set animation
            frame = 0;
            counter = 0;
            cw = true;
            isLastFrame = false;
            elapsedLastFrame = 0f;
        }



        /*********
        * ATTRIBUTES
        *********/

        public int Health { get; set; }

        public bool Dead { get; set; }

        public Vector2 Position { get; set; }

        public Vector2 Velocity
        {
            get { return velocity; }
            set
            {
                // Align divides Y by X, so X of zero gives an infinite or NaN angle instead of an
                // exception, and nothing reaches the catch from that path.
                try
                {
                    velocity = value;
                    Align();
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }
        }

        public float Rotation
        {
            get { return rotation; }
        }

        public Vector2 Origin
        {
            // Integer division: a 1400-pixel strip of 14 frames gives a frame 100 wide, so the
            // origin sits at x 50, the frame centre.
            get { return new Vector2(texture.Width / (2 * FRAMES_IN_TEXTURE), texture.Height / 2); }
        }

        public float Scale
        {
            get { return 0.32f; }
        }

        public float Depth
        {
            get { return 0.5f; }
        }

        public Rectangle Source
        {
            get { return new Rectangle(frame * (texture.Width / FRAMES_IN_TEXTURE), 0, texture.Width / FRAMES_IN_TEXTURE, texture.Height); }
        }


        /*
         * FUNCTIONS
         */

        public void LoadContent(ContentManager content)
        {
            walkTexture = content.Load<Texture2D>(WALK_ASSET_NAME);
            limpTexture = content.Load<Texture2D>(LIMP_ASSET_NAME);
            crushTexture = content.Load<Texture2D>(CRUSH_ASSET_NAME);
            texture = walkTexture;
        }

        public void Update(GameTime gameTime)
        {
            // don't update any thing, if Cootie is dead
            if (Dead)
                return;

            // do lasting frame, if we should
            if (isLastFrame)
            {
                // don't want to end with last frame popping up
                // so gameTime during last frame doesn't exceed an amount
                float elapsedGameTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                elapsedLastFrame += elapsedGameTime;
                if (elapsedLastFrame > 1f)
                {
                    Dead = true;
                }
                // just for good measure
                frame = FRAMES_IN_TEXTURE - 1;
                return;
            }

            // if not on last frame, continue normal updates
            int totalFrames = (int)(gameTime.TotalGameTime.TotalSeconds * FRAMES_PER_SECOND);
            frame = totalFrames % FRAMES_IN_TEXTURE;
            if (Health <= 0)
            {
                // Shifts the strip so the crush starts at frame 0 from the moment of death;
                // counter holds the frame at that moment, wrapping below zero by adding 14.
                frame = frame >= counter ? frame - counter : FRAMES_IN_TEXTURE + frame - counter;

                if (frame == FRAMES_IN_TEXTURE - 1)
                    isLastFrame = true;

            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (Dead)
                return;
            Vector2 shadowPos = Position + new Vector2(1, 2);
            spriteBatch.Draw(texture, shadowPos, Source, SHADOW_COLOR, Rotation, Origin, Scale, SpriteEffects.None, Depth);
            spriteBatch.Draw(texture, Position, Source, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth);
        }


        public void Travel(GameTime gameTime)
        {
            if (Health <= 0)
                return;
            Position += Velocity * ((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public void Align()
        {
            if (Health <= 0)
                return;
            // Atan only covers half a turn, so the X sign adds a quarter or three quarters of a
            // turn to face the sprite along its velocity; straight up or down (X of zero) takes
            // the quarter turn, as Atan of infinity is then a quarter turn either way.
            rotation = (float)Math.Atan(Velocity.Y / Velocity.X);
            if (Velocity.X >= 0)
                rotation += (float)Math.PI / 2;
            else
                rotation += 3 * (float)Math.PI / 2;
        }

        public void Jitter()
        {
            if (Health <= 0)
                return;
            float angle = cw ? 0.08f * (float)random.NextDouble() : -0.08f * (float)random.NextDouble();
            Matrix rotate = Matrix.CreateRotationZ(angle);
            Velocity = Vector2.Transform(Velocity, rotate);





            if (counter <= 0)
            {
                // Frames until the wobble turns the other way: 0 to 69 plus a sine term from -30
                // to 30, so it can be negative and flip again next call.
                counter = (int)(70 * random.NextDouble()) + (int)(30 * Math.Sin(10 * random.NextDouble()));
                cw = !cw;
            }
            else
            {
                counter--;
            }
        }

        public void Tweak(double d)
        {
            // d is a fraction of a full turn: 0.25 turns the velocity a quarter circle.
            float angle = (float)(2 * Math.PI * d);
            Matrix rotate = Matrix.CreateRotationZ(angle);
            Velocity = Vector2.Transform(Velocity, rotate);
        }

        public void Damage(int damage)
        {
            int healthBefore = Health;
            Health -= damage;
            if (Health < 0)
                Health = 0;


            // Speed falls in proportion to health left: at 40 of 100 the velocity is 0.4 of full,
            // and at zero it stops. Each hit scales by health left over health before it, so hits
            // add up to that ratio (a bug already at zero stays stopped).
            Velocity *= (1f * Health / Math.Max(healthBefore, 1));

            if (Health <= 0)
            {
                texture = crushTexture;
                // Stores the frame at death so Update can run the crush strip from its start.
                counter = frame;
            }
            else if (Health <= 50)
            {
                texture = limpTexture;
            }
        }

        public Rectangle GetBounds()
        {
            return new Rectangle(
                (int)(Position.X - Scale * Origin.X),
                (int)(Position.Y - Scale * Origin.Y),
                (int)(Scale * texture.Width / FRAMES_IN_TEXTURE),
                (int)(Scale * texture.Height));
        }

        public override string ToString()
        {
            return "Cootie [Position=" + Position.ToString() +
                    ", Velocity=" + Velocity.ToString() +
                    ", Rotation=" + Rotation * 180 / Math.PI + "]";
        }



    }
}
