/*
 * Runs the main menu, a vertical list of entries that are each bound to a game state and drawn
 * centred under a title. HandleInput moves the selection up and down, wrapping at both ends, and
 * hands the chosen entry's state to the game through SwitchState. When the game's Level is above
 * 0, Play instead calls ReverseState and is drawn as "Resume". LoadContent must run before Draw,
 * which measures every entry with the loaded font.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CootieBug {
    public class Menu {
        public static string FONT_ASSET_NAME = "BannerFont";

        private Game1 game;

        private string menuTitle;

        /// <summary>
        /// List order is both display order and the order that selectedEntry indexes.
        /// </summary>
        private List<MenuItem> menuItems;
        /// <summary>
        /// Kept within 0 to Count - 1 by the wrapping in HandleInput.
        /// </summary>
        private int selectedEntry;

        private InputAction menuUp;
        private InputAction menuDown;
        private InputAction menuSelect;
        private InputAction menuCancel;

        private SpriteFont myFont;

        public Menu(Game1 game) {
            this.game = game;
            menuTitle = "Menu";
            selectedEntry = 0;

            menuItems = new List<MenuItem>();
            menuItems.Add(new MenuItem("Play", Game1.INTRO_STATE));
            menuItems.Add(new MenuItem("Settings", Game1.SETTINGS_STATE));
            menuItems.Add(new MenuItem("Help", Game1.HELP_STATE));
            menuItems.Add(new MenuItem("HighScores", Game1.HIGHSCORE_STATE));
            // Quit and the cancel action both pass VICTORY_STATE.
            menuItems.Add(new MenuItem("Quit", Game1.VICTORY_STATE));

            menuUp = new InputAction(
                new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp },
                new Keys[] { Keys.Up },
                true);   
            menuDown = new InputAction(
                new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown },
                new Keys[] { Keys.Down },
                true);
            menuSelect = new InputAction(
                new[] { Buttons.A, Buttons.Start }, 
                new Keys[2] { Keys.Enter, Keys.Space }, 
                true);
            menuCancel = new InputAction(
                new Buttons[] { Buttons.B, Buttons.Back }, 
                new Keys[] { Keys.Escape }, 
                true);
        }

        public void HandleInput(GameTime gameTime, InputState input, PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            // Up from the first entry wraps to the last: with five items, index 0 drops to -1 and
            // becomes 4.
            if(menuUp.Evaluate(input, controllingPlayer, out playerIndex)) {
                selectedEntry--;
                if(selectedEntry < 0)
                    selectedEntry = menuItems.Count - 1;
            }
            // Down from the last entry wraps to the first: index 4 rises to 5 and becomes 0.
            if(menuDown.Evaluate(input, controllingPlayer, out playerIndex)) {
                selectedEntry++;
                if(selectedEntry >= menuItems.Count) selectedEntry = 0;
            }
            // Up and down are tested independently, but cancel is only tested in a frame where
            // select did not fire.
            if(menuSelect.Evaluate(input, controllingPlayer, out playerIndex)) {
                string menuSelected = menuItems[selectedEntry].Text;
                // Play is matched by its text, and the stored Text stays "Play" even while Draw
                // shows "Resume", so this test still finds it.
                if(menuSelected.Equals("Play") && game.Level > 0)
                    game.ReverseState();
                else
                    game.SwitchState(menuItems[selectedEntry].State);   
            }
            else if(menuCancel.Evaluate(input, controllingPlayer, out playerIndex)) {
                game.SwitchState(Game1.VICTORY_STATE);
            }
        }

        public void LoadContent(ContentManager content) {
            myFont = content.Load<SpriteFont>(FONT_ASSET_NAME);
        }
        
        public void Update(GameTime gameTime) {

        }

        public void Draw(SpriteBatch spriteBatch) {
            // The first pass sums the line heights so that the block can be centred vertically.
            float height = 0;

            foreach(MenuItem menuItem in menuItems) {
                height += myFont.MeasureString(menuItem.Text).Y;
            }

            float centerX = game.GraphicsDevice.Viewport.Width * 0.5f;
            // With a viewport 480 high and five lines of 40 pixels each, startY = (480 - 200) / 2
            // = 140. Each entry's origin is its own centre, so the first entry's centre, not its
            // top, sits there.
            float startY = (game.GraphicsDevice.Viewport.Height - height) * 0.5f;

            Vector2 position = new Vector2(centerX, startY);

            for(int i = 0; i < menuItems.Count; ++i) {
                string menuText = menuItems[i].Text;
                // The swap to "Resume" changes only the drawn string, not the item.
                if(menuText.Equals("Play") && game.Level > 0)
                    menuText = "Resume";

                Color color = (i == selectedEntry) ? Color.LightSteelBlue : Color.White;
                // Half the measured size as the origin centres each entry on centerX.
                Vector2 origin = myFont.MeasureString(menuText) * 0.5f;

                spriteBatch.DrawString(myFont, menuText, position, color, 0, origin, 1.0f, SpriteEffects.None, 0);

                // Moves down by the height of the string actually drawn.
                position += new Vector2(0, myFont.MeasureString(menuText).Y);                
            }

            // The title sits 80 pixels from the top, centred by its half-size origin and drawn 1.5
            // times larger.
            Vector2 titlePosition = new Vector2(game.GraphicsDevice.Viewport.Width / 2, 80);
            Vector2 titleOrigin = myFont.MeasureString(menuTitle) / 2;
            float titleScale = 1.5f;

            spriteBatch.DrawString(myFont, menuTitle, titlePosition, Color.Black, 0, titleOrigin, titleScale, SpriteEffects.None, 0);
        }
    }
}
