/*
 * Shows a settings screen with two volume sliders, Music and Effects, each an integer from 0 to
 * 100. HandleInput moves the selection with up and down, wrapping at both ends. Left and right
 * step the selected value by a tenth of its range, clamp it or snap it to a step, and pass value /
 * 100 to the game's matching volume method. Draw puts the names in a left column and a scaled
 * slider bar with a knob to their right, centres the whole block in the viewport and draws the
 * title above it. LoadContent must run before Draw, which uses the font and both textures.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CootieBug {
    /// <summary>
    /// One slider setting: a labelled integer with its allowed range and a selection flag.
    /// </summary>
    public class SettingsItem {
        public string Text { get; set; }
        public int Value { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool IsSelected { get; set; }

        public SettingsItem() { }

        public SettingsItem(string text, int value, int minValue, int maxValue) {
            Text = text;
            Value = value;
            MinValue = minValue;
            MaxValue = maxValue;
            IsSelected = false;
        }

        public float Percent {
            // Value divided by the width of the range, as a float: 50 in 0..100 gives 0.5, which
            // Draw uses to place the knob along the bar. If MaxValue equals MinValue, the float
            // division gives infinity or NaN instead of throwing.
            get { return 1.0f * Value / (MaxValue - MinValue); }
        }
    }

    public class Settings {
        public const string FONT_ASSET_NAME = "BannerFont",
                            SLIDER_BAR_ASSET_NAME = "slider_bar",
                            SLIDER_KNOB_ASSET_NAME = "slider_knob";
        /// <summary>
        /// Width in pixels that the bar texture is stretched to, whatever the texture's own width.
        /// </summary>
        private const float BAR_LENGTH = 250.0f;
        

        private Game1 game;

        private string settingsTitle;

        private List<SettingsItem> settingsItems;
        private int selectedEntry;

        private InputAction settingsUp;
        private InputAction settingsDown;
        private InputAction settingsLeft;
        private InputAction settingsRight;

        private SpriteFont myFont;
        /// <summary>
        /// Both textures, like the font, stay null until LoadContent runs.
        /// </summary>
        private Texture2D sliderBarTexture, sliderKnobTexture;
        
        public Settings(Game1 game) {
            this.game = game;
            settingsTitle = "Settings";
            selectedEntry = 0;

            settingsItems = new List<SettingsItem>();
            settingsItems.Add(new SettingsItem("Music", 50, 0, 100));
            settingsItems.Add(new SettingsItem("Effects", 50, 0, 100));

            settingsUp = new InputAction(
                new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp },
                new Keys[] { Keys.Up },
                true);
            settingsDown = new InputAction(
                new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown },
                new Keys[] { Keys.Down },
                true);
            settingsLeft = new InputAction(
                new Buttons[] { Buttons.DPadLeft, Buttons.LeftThumbstickLeft },
                new Keys[] { Keys.Left },
                true);
            settingsRight = new InputAction(
                new Buttons[] { Buttons.DPadRight, Buttons.LeftThumbstickRight },
                new Keys[] { Keys.Right },
                true);
        }

        public void HandleInput(GameTime gameTime, InputState input, PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            if(settingsUp.Evaluate(input, controllingPlayer, out playerIndex)) {
                selectedEntry--;
                if(selectedEntry < 0)
                    selectedEntry = settingsItems.Count - 1;
            }
            if(settingsDown.Evaluate(input, controllingPlayer, out playerIndex)) {
                selectedEntry++;
                if(selectedEntry >= settingsItems.Count) selectedEntry = 0;
            }
            if(settingsLeft.Evaluate(input, controllingPlayer, out playerIndex)) {
                // The step is a tenth of the range, rounded to a whole number, so 0..100 gives 10.
                double stepSize = System.Math.Round((settingsItems[selectedEntry].MaxValue - settingsItems[selectedEntry].MinValue) / 10.0);
                double value = settingsItems[selectedEntry].Value - stepSize;

                // Below the minimum the value clamps to it. Otherwise it snaps to the nearest
                // multiple of the step, so 47 - 10 = 37 gives 3.7, which rounds to 4, for 40.
                // Math.Round rounds halves to even by default, so 25 snaps to 20 while 35 snaps to
                // 40.
                if(value < settingsItems[selectedEntry].MinValue)
                    value = settingsItems[selectedEntry].MinValue;
                else
                    value = stepSize * System.Math.Round(value / stepSize);

                // After clamping or snapping, the value is already whole for integer bounds, so
                // the cast loses nothing.
                settingsItems[selectedEntry].Value = (int) value;

                string settingsSelected = settingsItems[selectedEntry].Text;
                // Dividing by 100 maps the 0..100 slider onto 0.0..1.0, so 40 becomes 0.4.
                if(settingsSelected.Equals("Music"))
                    game.AdjustMusicVolume((float)(value / 100.0));
                else if(settingsSelected.Equals("Effects"))
                    game.AdjustEffectsVolume((float)(value / 100.0));
            }
            if(settingsRight.Evaluate(input, controllingPlayer, out playerIndex)) {
                double stepSize = System.Math.Round((settingsItems[selectedEntry].MaxValue - settingsItems[selectedEntry].MinValue) / 10.0);
                double value = settingsItems[selectedEntry].Value + stepSize;

                // Above the maximum the value clamps: 95 + 10 = 105 becomes 100. Otherwise it
                // snaps to a step as on the left side.
                if(value > settingsItems[selectedEntry].MaxValue)
                    value = settingsItems[selectedEntry].MaxValue;
                else
                    value = stepSize * System.Math.Round(value / stepSize);

                settingsItems[selectedEntry].Value = (int) value;
                
                string settingsSelected = settingsItems[selectedEntry].Text;
                if(settingsSelected.Equals("Music"))
                    game.AdjustMusicVolume((float)(value / 100.0));
                else if(settingsSelected.Equals("Effects"))
                    game.AdjustEffectsVolume((float)(value / 100.0));
            }
        }
        
        public void LoadContent(ContentManager content) {
            myFont = content.Load<SpriteFont>(FONT_ASSET_NAME);
            sliderBarTexture = content.Load<Texture2D>(SLIDER_BAR_ASSET_NAME);
            sliderKnobTexture = content.Load<Texture2D>(SLIDER_KNOB_ASSET_NAME);
        }

        public void Update(GameTime gameTime) {

        }

        public void Draw(SpriteBatch spriteBatch) {
            float width = 0;
            float height = 0;
            // Finds the widest label and the total height of the labels, so that the whole block
            // can be centred.
            foreach(SettingsItem settingsItem in settingsItems) {
                if(myFont.MeasureString(settingsItem.Text).X > width)
                    width = myFont.MeasureString(settingsItem.Text).X;
                height += myFont.MeasureString(settingsItem.Text).Y;
            }

            // A 40-pixel gap separates the labels from the bars. With a widest label of 120
            // pixels, totalWidth = 120 + 40 + 250 = 410, and an 800-pixel viewport gives startX =
            // 195 and valueStartX = 355.
            float totalWidth = width + 40 + BAR_LENGTH;
            float startX = (game.GraphicsDevice.Viewport.Width - totalWidth) * 0.5f;
            float valueStartX = startX + width + 40;
            float startY = (game.GraphicsDevice.Viewport.Height - height) * 0.5f;

            for(int i = 0; i < settingsItems.Count; ++i) {
                string menuText = settingsItems[i].Text;

                float percent = settingsItems[i].Percent;

                Color color = (i == selectedEntry) ? Color.LightSteelBlue : Color.White;

                Vector2 position = new Vector2(startX, startY);
                // An origin at 1 / 2.5 of the text height lifts the label by 40 percent of its
                // height, relative to startY, the same line on which the bar is centred.
                Vector2 textOrigin = new Vector2(0, myFont.MeasureString(menuText).Y / 2.5f);
                spriteBatch.DrawString(myFont, menuText, position, color, 0, textOrigin, 1.0f, SpriteEffects.None, 0);

                // The factor that stretches the bar texture to BAR_LENGTH. The knob is drawn with
                // the same factor.
                float sliderScale = BAR_LENGTH / (1.0f * sliderBarTexture.Width);
                position = new Vector2(valueStartX, startY);
                // The origin is in texture pixels; Draw scales it with the texture.
                Vector2 sliderBarOrigin = new Vector2(0, sliderBarTexture.Height / 2f);
                // The bar gets layer depth 0.5 and the knob 0. How these order depends on the sort
                // mode passed to spriteBatch.Begin.
                spriteBatch.Draw(sliderBarTexture, position, null, Color.White, 0, sliderBarOrigin, sliderScale, SpriteEffects.None, 0.5f);

                // sliderScale times the texture width equals BAR_LENGTH, so a percent of 0.5 puts
                // the knob 125 pixels right of valueStartX.
                float sliderPosition = valueStartX + percent * sliderScale * sliderBarTexture.Width;
                position = new Vector2(sliderPosition, startY);
                // The origin is the knob's bottom-right corner, so the knob is drawn up and to the
                // left of its point on the bar.
                Vector2 sliderKnobOrigin = new Vector2(sliderKnobTexture.Width, sliderKnobTexture.Height);
                spriteBatch.Draw(sliderKnobTexture, position, null, Color.White, 0, sliderKnobOrigin, sliderScale, SpriteEffects.None, 0);

                // Each row moves down by the height of its label.
                startY += myFont.MeasureString(menuText).Y;
            }

            // The title sits 80 pixels from the top, centred by its half-size origin and drawn 1.5
            // times larger.
            Vector2 titlePosition = new Vector2(game.GraphicsDevice.Viewport.Width / 2, 80);
            Vector2 titleOrigin = myFont.MeasureString(settingsTitle) / 2;
            float titleScale = 1.5f;

            spriteBatch.DrawString(myFont, settingsTitle, titlePosition, Color.Black, 0, titleOrigin, titleScale, SpriteEffects.None, 0);
        }
    }
}
