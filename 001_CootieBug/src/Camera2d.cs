/*
 * Keeps a 2D view's position, rotation and zoom and turns them into a matrix that maps world
 * coordinates to screen coordinates.
 */
namespace CootieBug;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class Camera2d
{
    public Camera2d()
    {
        zoom = 1.0f;
        rotation = 0.0f;
        position = Vector2.Zero;
    }

    private Vector2 position;
    public Vector2 Position
    {
        get { return position; }
        set { position = value; }
    }

    private float rotation;
    public float Rotation
    {
        get { return rotation; }
        set { rotation = value; }
    }

    private float zoom;
    public float Zoom
    {
        get { return zoom; }
        set
        {
            zoom = value;
            // Zoom never goes below 0.1, whatever is assigned.
            if (zoom < 0.1f) zoom = 0.1f;       // Prevent Divide by Zero bug
        }
    }

    public void Move(Vector2 amount)
    {
        position += amount;
    }

    public void MoveX(float amount)
    {
        position.X += amount;
    }

    public void MoveY(float amount)
    {
        position.Y += amount;
    }

    public Matrix GetTransformationMatrix(GraphicsDevice graphicsDevice)
    {
        // The steps apply left to right: move Position to the origin, rotate, scale, then shift to
        // the viewport center, so Position lands at screen center; with Position (100,50) and an
        // 800x480 viewport, world (100,50) maps to (400,240).
        Matrix matrix = Matrix.CreateTranslation(new Vector3(-Position.X, -Position.Y, 0f))
                        *  Matrix.CreateRotationZ(Rotation)
                        *  Matrix.CreateScale(new Vector3(Zoom, Zoom, 1f))
                        * Matrix.CreateTranslation(new Vector3(graphicsDevice.Viewport.Width * 0.5f, graphicsDevice.Viewport.Height * 0.5f, 0f));
        return matrix;
    }
}
