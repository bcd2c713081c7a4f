/*
 * Describes one input action as a set of gamepad buttons and keys, and reports whether any of them
 * counts as pressed in a given InputState. The flag chosen at construction decides whether a held
 * input counts or only a fresh press.
 */
namespace CootieBug;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

// Cloned from Microsoft Game State Management with namespace change

/// <summary>
/// Helper for checking when a key or button has been pressed
/// in a way that works for either keyboard, gamepad, or mouse input.
/// </summary>
public class InputAction
{
    private readonly Buttons[] buttons;
    private readonly Keys[] keys;
    private readonly bool newPressOnly;

    public InputAction( Buttons[] buttons, Keys[] keys, bool newPressOnly )
    {
        // Copies the arrays so later changes to the caller's arrays do not alter the action; a
        // null array becomes empty and never matches.
        this.buttons = buttons is not null
            ? buttons.Clone() as Buttons[]
            : new Buttons[0];
        this.keys = keys is not null
            ? keys.Clone() as Keys[]
            : new Keys[0];

        this.newPressOnly = newPressOnly;
    }

    private delegate bool ButtonPress(Buttons button, PlayerIndex? controllingPlayer,
        out PlayerIndex player);
    private delegate bool KeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex player);

    public bool Evaluate(InputState state, PlayerIndex? controllingPlayer, out PlayerIndex player)
    {
        ButtonPress buttonPress;
        KeyPress keyPress;

        if (newPressOnly)
        {
            buttonPress = state.IsNewButtonPress;
            keyPress = state.IsNewKeyPress;
        }
        else
        {
            buttonPress = state.IsButtonPressed;
            keyPress = state.IsKeyPressed;
        }

        // Buttons are checked before keys, and the first match returns at once with player set by
        // that check.
        foreach(Buttons button in buttons)
        {
            if(buttonPress(button, controllingPlayer, out player))
            {
                return true;
            }
        }

        foreach(Keys key in keys)
        {
            if(keyPress(key, controllingPlayer, out player))
            {
                return true;
            }
        }

        // With no match, player must still be assigned, so it gets One.
        player = PlayerIndex.One;
        return false;
    }
}
