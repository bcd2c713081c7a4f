/*
 * Draws an integer value as text with a drop shadow, placed so that a chosen corner of the text
 * sits on Position. LoadContent must run before Origin or Draw, because both measure or draw with
 * the font it loads. Subclasses override Text, and Origin measures the current text on every call,
 * so the anchor stays right as the string changes length.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CootieBug {
    class BasicLabel {
        public static String ASSET_NAME = "LabelFont";
        /// <summary>
        /// Anchor codes for the corner of the text that sits on Position.
        /// </summary>
        public const int ANCHOR_NW = 1;
        public const int ANCHOR_SW = 2;
        public const int ANCHOR_NE = 3;
        public const int ANCHOR_SE = 4;
        /// <summary>
        /// A fixed culture, so subclasses that format numbers get the same output whatever the
        /// machine's locale.
        /// </summary>
        public static CultureInfo EN_US = new CultureInfo("en-US");

        /// <summary>
        /// Null until LoadContent runs.
        /// </summary>
        private SpriteFont myFont;

        public BasicLabel() {
            Value = 100;
            Position = new Vector2(400, 240);
            Anchor = ANCHOR_NW;
        }

        public int Value { get; set; }

        public virtual string Text {
            get { return Value.ToString(); }
        }

        public int Anchor { get; set; }

        public Vector2 Position { get; set; }

        public float Rotation {
            get { return 0; }
        }

        public Vector2 Origin {
            get {
                // Any value other than NW, SW or NE falls to the default, so it anchors south-east.
                switch(Anchor) {
                    case ANCHOR_NW: return new Vector2(0, 0);
                    case ANCHOR_SW: return new Vector2(0, myFont.MeasureString(Text).Y);
                    case ANCHOR_NE: return new Vector2(myFont.MeasureString(Text).X, 0);
                    default: return new Vector2(myFont.MeasureString(Text).X, myFont.MeasureString(Text).Y);
                } 
            }
        }

        public float Scale {
            get { return 1.0f; }
        }

        public float Depth {
            get { return 0.01f; }
        }

        public void LoadContent(ContentManager content) {
            myFont = content.Load<SpriteFont>(ASSET_NAME);
        }
        
        public void Update(GameTime gameTime) {
            
        }

        public void Draw(SpriteBatch spriteBatch) {
            // Subtracting 2 from the origin moves the shadow 2 pixels right and down: with the NW
            // origin (0,0), the shadow's top-left corner lands at Position + (2,2).
            Vector2 correction = Origin + new Vector2(-2.0f, -2.0f);
            // The shadow is drawn first, with a tenth of the main copy's depth: 0.001 against
            // 0.01.
            spriteBatch.DrawString(myFont, Text, Position, Color.Black, Rotation, correction, Scale, 0, Depth * 0.1f); 
            spriteBatch.DrawString(myFont, Text, Position, Color.AntiqueWhite, Rotation, Origin, Scale, 0, Depth);
        }

        public override string ToString() {
            return "BasicLabel [assetName=" + ASSET_NAME + "]";
        }
    }
}
