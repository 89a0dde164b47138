// A stand-in for the Unity engine: the frame's time and input, which the host sets before each Update.
namespace UnityEngine
{
    public enum KeyCode { Return, KeypadEnter, Backspace, Escape, Delete }

    public static class Time
    {
        public static float unscaledDeltaTime;
    }

    public static class Input
    {
        public static string inputString = "";
        public static KeyCode[] keysDown = new KeyCode[0];

        public static bool GetKeyDown(KeyCode key) { return System.Array.IndexOf(keysDown, key) >= 0; }
    }
}
