using UnityEngine;

namespace BRITENEX.App.ImageManagement
{
    public static class ImageUtilities
    {
        /// <summary>
        /// The largest rectangle of the target's proportions centred in the texture, in whole
        /// pixels. A texture already scaled to cover the target gives the target size.
        /// </summary>
        public static Rect GetCropRect(Texture2D texture, Vector2 targetSize)
        {
            float width = texture.width;
            float height = texture.height;
            if (targetSize.x <= 0 || targetSize.y <= 0)
                return new Rect(0, 0, width, height);

            float targetRatio = targetSize.x / targetSize.y;
            float cropWidth = Mathf.Min(width, Mathf.Round(height * targetRatio));
            float cropHeight = Mathf.Min(height, Mathf.Round(width / targetRatio));

            return new Rect(Mathf.Floor((width - cropWidth) / 2), Mathf.Floor((height - cropHeight) / 2), cropWidth, cropHeight);
        }
    }
}
