// Stand-in for VacuumShaders Texture Extensions: resizes a texture in place, nearest-neighbour when it holds pixels.
using System.Linq;
using UnityEngine;

namespace VacuumShaders.TextureExtensions
{
    public static class TextureResizePro
    {
        public static void ResizePro(this Texture2D texture, int width, int height, bool hasMipMap = true)
        {
            int w0 = texture.width, h0 = texture.height;
            Color32[] src = texture.GetPixels32();
            texture.Resize(width, height);
            if (src == null || src.Length != w0 * h0 || src.All(c => c.r == 0 && c.g == 0 && c.b == 0 && c.a == 0)) return; // no pixels held
            var dst = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    dst[y * width + x] = src[(2 * y + 1) * h0 / (2 * height) * w0 + (2 * x + 1) * w0 / (2 * width)];
            texture.SetPixels32(dst);
            texture.Apply(hasMipMap);
        }
    }
}
