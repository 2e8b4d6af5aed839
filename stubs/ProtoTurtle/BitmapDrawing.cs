// Stand-in for ProtoTurtle BitmapDrawing (ProtoTurtle.BitmapDrawing): extension methods that draw shapes
// into a Texture2D with SetPixel (the caller Applies the texture).
using UnityEngine;

namespace ProtoTurtle.BitmapDrawing
{
    public static class BitmapDrawingExtensions
    {
        // Fills the pixels of rect (x, y from the texture's bottom-left corner, clipped to the texture).
        public static void DrawFilledRectangle(this Texture2D texture, Rect rect, Color color)
        {
            int xMin = Mathf.Max(0, Mathf.RoundToInt(rect.x));
            int yMin = Mathf.Max(0, Mathf.RoundToInt(rect.y));
            int xMax = Mathf.Min(texture.width, Mathf.RoundToInt(rect.x + rect.width));
            int yMax = Mathf.Min(texture.height, Mathf.RoundToInt(rect.y + rect.height));
            for (int y = yMin; y < yMax; y++)
            {
                for (int x = xMin; x < xMax; x++)
                {
                    texture.SetPixel(x, y, color);
                }
            }
        }
    }
}
