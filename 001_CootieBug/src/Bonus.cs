/*
 * Counts a bonus down from 100 while the game runs and shows it as whole-number currency text,
 * anchored at its south-west corner.
 */
namespace CootieBug;

using System;
using Microsoft.Xna.Framework;

class Bonus : BasicLabel
{
    static int BONUS_DEDUCTION = 2;

    private float ElapsedSinceDeduct = 0f;
    private bool Paused = false;
    private float SecondsBetweenDeduct = 3;

    public Bonus()
    {
        Value = 100;
        Position = new Vector2(600f, 440f);
        Anchor = ANCHOR_SW;
        ElapsedSinceDeduct = 0f;
        Paused = false;
    }

    public override string Text
    {
        get {
            return "Bonus: " + Value.ToString("C0", EN_US);
        }
    }

    public void Update(GameTime gameTime)
    {
        if (Paused) return;
        if (Value == 0) return;

        float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        ElapsedSinceDeduct += elapsedSeconds;

        // Once more than 3 seconds have built up, 2 is taken off and only 3 seconds are removed,
        // so leftover time carries into the next wait; 3.1 s leaves 0.1 s. The value stops at 0.
        if (ElapsedSinceDeduct > SecondsBetweenDeduct)
        {
           Value -= BONUS_DEDUCTION;
           if (Value <= 0) Value = 0;
           ElapsedSinceDeduct -= SecondsBetweenDeduct;
        }
    }

    override public String ToString()
    {
        return "Bonus [Value=" + Value + ", Position=" + Position + "]";
    }
}
