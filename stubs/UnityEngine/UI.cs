// A stand-in for the Unity engine's UI components that CalculatorGame draws with.
namespace UnityEngine.UI
{
    public sealed class Image : Component
    {
        public Color color;
        public bool enabled = true;
        public readonly RectTransform rectTransform = new RectTransform();
    }

    public sealed class Text : Component
    {
        public string text = "";
        public Color color;
        public readonly RectTransform rectTransform = new RectTransform();
    }

    public sealed class Slider : Component
    {
        public float value;
    }
}
