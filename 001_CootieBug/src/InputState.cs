namespace CootieBug;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Keeps this frame's and the last frame's keyboard state and the four gamepads' states,
/// so InputAction can tell a new press from a held one.
/// </summary>
public class InputState
{
    public const int MaxInputs = 4;

    private KeyboardState currentKeyboardState;
    private KeyboardState lastKeyboardState;

    private readonly GamePadState[] currentGamePadStates = new GamePadState[MaxInputs];
    private readonly GamePadState[] lastGamePadStates = new GamePadState[MaxInputs];

    /// <summary>
    /// Reads the latest state; call once at the start of each frame.
    /// </summary>
    public void Update()
    {
        lastKeyboardState = currentKeyboardState;
        currentKeyboardState = Keyboard.GetState();

        for(int i = 0; i < MaxInputs; i++)
        {
            lastGamePadStates[i] = currentGamePadStates[i];
            currentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
        }
    }

    /// <summary>
    /// Down this frame and up the last one. The keyboard is shared, so with a controlling
    /// player the key counts for that player; with null it is reported for player One.
    /// </summary>
    public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex player)
    {
        player = controllingPlayer ?? PlayerIndex.One;
        return currentKeyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key);
    }

    public bool IsKeyPressed(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex player)
    {
        player = controllingPlayer ?? PlayerIndex.One;
        return currentKeyboardState.IsKeyDown(key);
    }

    /// <summary>
    /// Down this frame and up the last one on the controlling player's pad, or with null on
    /// any of the four; player says which one.
    /// </summary>
    public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex player)
    {
        return IsPressed(button, controllingPlayer, true, out player);
    }

    public bool IsButtonPressed(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex player)
    {
        return IsPressed(button, controllingPlayer, false, out player);
    }

    private bool IsPressed(Buttons button, PlayerIndex? controllingPlayer, bool newPressOnly, out PlayerIndex player)
    {
        for(int i = 0; i < MaxInputs; i++)
        {
            player = (PlayerIndex)i;
            if(controllingPlayer.HasValue && controllingPlayer.Value != player)
                continue;

            if(currentGamePadStates[i].IsButtonDown(button) &&
                (!newPressOnly || lastGamePadStates[i].IsButtonUp(button)))
                return true;
        }

        player = controllingPlayer ?? PlayerIndex.One;
        return false;
    }
}
