using UnityEngine;

namespace App
{
    /// <summary>
    /// Holds pairs of colors; nothing in this file reads them.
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
