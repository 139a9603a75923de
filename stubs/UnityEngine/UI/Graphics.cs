// Stand-in for the Unity engine: UI graphics (Graphic, Image, Text) and Mask; they hold their settings, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Material _material;

        public Color color { get; set; }
        public bool raycastTarget { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // Each graphic gets a blank material of its own on first use.
        public Material material { get { return _material ?? (_material = new Material((Shader)null)); } }

        // Nothing is laid out or drawn, so there is nothing to rebuild.
        public void SetAllDirty() { }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Radial360 }
        public enum Origin360 { Top }

        [SerializeField] Sprite _sprite;
        float _fillAmount = 1f;

        // Serialized, so that an image of the scene shows a blank placeholder sprite as its art.
        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public bool fillClockwise { get; set; }
        public int fillOrigin { get; set; }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }

        // The sprite's size on a canvas of 100 pixels per unit.
        public float preferredWidth { get { return sprite == null ? 0 : sprite.rect.width * 100f / sprite.pixelsPerUnit; } }
        public float preferredHeight { get { return sprite == null ? 0 : sprite.rect.height * 100f / sprite.pixelsPerUnit; } }
    }

    public class Text : Graphic
    {
        string _text = "";

        public string text { get { return _text; } set { _text = value ?? ""; } }
        public int fontSize { get; set; }
        public float lineSpacing { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }
}
