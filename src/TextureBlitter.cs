using UnityEngine;

/// <summary>
/// Draws one texture onto another on the CPU.
/// </summary>
public static class TextureBlitter
{
    /// <summary>
    /// Copies overlay into target with its bottom-left pixel at (x, y); pixels falling outside target
    /// are skipped. With alphaBlend the overlay is laid over by its alpha, otherwise it replaces the
    /// pixels. Applies and returns target.
    /// </summary>
    public static Texture2D Blit(Texture2D target, Texture2D overlay, int x, int y, bool alphaBlend)
    {
        Color32[] targetPixels = target.GetPixels32();
        Color32[] overlayPixels = overlay.GetPixels32();
        int targetWidth = target.width;
        int targetHeight = target.height;
        int overlayWidth = overlay.width;
        int overlayHeight = overlay.height;

        for (int oy = 0; oy < overlayHeight; oy++)
        {
            int ty = y + oy;
            if (ty < 0 || ty >= targetHeight)
            {
                continue;
            }

            for (int ox = 0; ox < overlayWidth; ox++)
            {
                int tx = x + ox;
                if (tx < 0 || tx >= targetWidth)
                {
                    continue;
                }

                Color32 source = overlayPixels[oy * overlayWidth + ox];
                int index = ty * targetWidth + tx;
                if (alphaBlend)
                {
                    Color32 destination = targetPixels[index];
                    Color32 blended = Color32.Lerp(destination, source, source.a / 255f);
                    blended.a = (byte)(source.a + destination.a * (255 - source.a) / 255);
                    targetPixels[index] = blended;
                }
                else
                {
                    targetPixels[index] = source;
                }
            }
        }

        target.SetPixels32(targetPixels);
        target.Apply();
        return target;
    }
}
