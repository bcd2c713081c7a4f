/*
 * Shows a label reading "Cooties: N", starting at 0 with its top-left corner at (600, 0), and
 * leaves loading and drawing to the base class.
 */
using Microsoft.Xna.Framework;

namespace CootieBug {
    class Counter : BasicLabel {
        public Counter()
        {
            Value = 0;
            Position = new Vector2(600, 0);
            Anchor = ANCHOR_NW;
        }

        public override string Text {
            get { return "Cooties: " + Value.ToString(); }
        }

        public override string ToString() {
            return "Counter [Value=" + Value + ", Position=" + Position + "]";
        }
    }
}
