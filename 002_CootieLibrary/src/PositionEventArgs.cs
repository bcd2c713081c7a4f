/*
 * Carries a reticule's new position to PositionChangedEvent handlers; the setter lets a handler
 * replace it.
 */
using System;
using Microsoft.Xna.Framework;

namespace CootieLibrary
{
	public class PositionEventArgs : EventArgs
	{
		private Vector2 position;

		public PositionEventArgs (Vector2 position) 
		{
			this.position = position;
		}
		
		public Vector2 Position 
		{
			get { return position; }
			set { position = value; }
		}
	}
}
