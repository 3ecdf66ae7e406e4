// Stand-in for the TextureScale script (outside code): resizes a texture in place, each new pixel
// interpolated bilinearly from the four nearest old ones.
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        int oldWidth = texture.width, oldHeight = texture.height;
        var old = texture.GetPixels();
        var pixels = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            float sy = newHeight > 1 ? y * (oldHeight - 1f) / (newHeight - 1f) : 0;
            int y0 = Mathf.FloorToInt(sy), y1 = Mathf.Min(y0 + 1, oldHeight - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sx = newWidth > 1 ? x * (oldWidth - 1f) / (newWidth - 1f) : 0;
                int x0 = Mathf.FloorToInt(sx), x1 = Mathf.Min(x0 + 1, oldWidth - 1);
                var bottom = Color.Lerp(old[y0 * oldWidth + x0], old[y0 * oldWidth + x1], sx - x0);
                var top = Color.Lerp(old[y1 * oldWidth + x0], old[y1 * oldWidth + x1], sx - x0);
                pixels[y * newWidth + x] = Color.Lerp(bottom, top, sy - y0);
            }
        }
        texture.Resize(newWidth, newHeight);
        texture.SetPixels(pixels);
        texture.Apply();
    }
}
