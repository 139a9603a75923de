using UnityEngine;

namespace App
{
    /// <summary>
    /// Holds pairs of colors.
    /// </summary>
    public class ColorDuoPalette : ScriptableObject
    {
        [System.Serializable]
        public class ColorDuo
        {
            public Color ColorA, ColorB;
        }

        public ColorDuo[] Palette;
    }
}
