// A stand-in for the Unity engine: the objects, components and attributes that CalculatorGame uses.
namespace UnityEngine
{
    public sealed class SerializeField : System.Attribute { }

    public sealed class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class GameObject
    {
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) { activeSelf = value; }
    }

    public class Component
    {
        public string name;
        /// <summary>
        /// Each component here gets its own GameObject; in Unity, components on one object share
        /// it.
        /// </summary>
        public readonly GameObject gameObject = new GameObject();
    }

    public class MonoBehaviour : Component { }

    public sealed class RectTransform : Component
    {
        public Vector2 anchoredPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;
    }
}
