/*
 * Holds a message and draws it centered on Position with a black drop shadow, each line below the
 * one before. LoadContent must run before Draw or Origin, since both measure text with the loaded
 * font.
 */
namespace CootieBug;

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Show message to player in center of screen for a short duration.
/// </summary>
public class Banner
{
    public static string ASSET_NAME = "BannerFont";

    private SpriteFont myFont;
    
    private string text;
    public string Text { get => text; set => text = value; }
    
    private Vector2 position;
    public Vector2 Position { get => position; set => position = value; }

    public Banner()
    {
        Position = new Vector2(400,240);
        reset();
    }

    public Banner(Vector2 position)
    {
        Position = position;
        reset();
    }

    public float Rotation => 0f;
    /// <summary>
    /// Measures the whole Text at once; Draw does not use this and centers each line on its own
    /// instead.
    /// </summary>
    public Vector2 Origin => myFont.MeasureString(Text)/2;
    public float Scale => 1f;
    public float Depth => 0.01f;

    
    public void reset()
    {
        Text = "";
    }

    public void LoadContent(ContentManager content)
    {
        myFont = content.Load<SpriteFont>(ASSET_NAME);
    }

    public void Update(GameTime gameTime)
    {
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        Vector2 position = Position;

        // Splitting on both characters means a "\r\n" pair yields an empty entry between the two
        // lines.
        string[] lines = Text.Split('\r', '\n');
        foreach(string item in lines)
        {
          Vector2 centeredOrigin = myFont.MeasureString(item) / 2;

          // Subtracting 2 from the origin draws the black copy 2 pixels right of and below the
          // light text, at a tenth of its layer depth.
          var displayOrigin = centeredOrigin + new Vector2(-2, -2);      // Shadow is ~ -2px, -2px
              spriteBatch.DrawString(myFont, item, position, Color.Black, Rotation, displayOrigin, Scale, SpriteEffects.None, Depth * 0.1f);
              spriteBatch.DrawString(myFont, item, position, Color.AntiqueWhite, Rotation, centeredOrigin, Scale, SpriteEffects.None, Depth);

          position += new Vector2(0f, myFont.MeasureString(item).Y);
        }
    }

    override public String ToString()
    {
        return "Banner [assetName=" + ASSET_NAME + "]";
    }

};
