/*
 * Shows the income as whole US-dollar currency, so 100 reads "Income: $100", with the text's
 * bottom-left corner anchored at (200, 440).
 */
using Microsoft.Xna.Framework;

namespace CootieBug {
    class Income : BasicLabel {
        public Income() {
            Value = 100;
            Position = new Vector2(200, 440);
            Anchor = ANCHOR_SW;
        }

        public override string Text {
            get { return "Income: " + Value.ToString("C0", EN_US); }
        }

        public override string ToString() {
            return "Income [Value=" + Value + ", Position=" + Position + "]";
        }
    }
}
