/*
 * Declares the handler signature: a sender object and PositionEventArgs.
 */
using Microsoft.Xna.Framework;

namespace CootieLibrary
{
    public delegate void PositionChangedEventHandler(object sender, PositionEventArgs e);
}
