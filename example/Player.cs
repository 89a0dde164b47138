// Stands in for the Unity player and the scene it loads: creates the game's objects, calls Awake, then runs
// Update about 30 times a second with the keys typed in the terminal, and draws the screen as text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace JuicyCalculator.Example
{
    /// <summary>
    /// Drives CalculatorGame from outside through reflection, reaching its non-public fields and
    /// its Awake and Update methods; the tests build and step the game with the same Load, Frame,
    /// Part, Shown and Active methods.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// Only non-public instance members match, so GetField and GetMethod give null for a public
        /// or static member of the name asked for.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Captions for the keys that Load creates, in the order they are added; each key is a
        /// RectTransform named "Key " plus its caption, such as "Key DEL".
        /// </summary>
        private static readonly string[] KeyNames = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "DEL", "CLEAR", "=" };

        public static void Main()
        {
            CalculatorGame game = Load();
            Stopwatch watch = Stopwatch.StartNew();
            // The last screen written, so the terminal is cleared and redrawn only on frames where
            // the text changed.
            string shown = null;
            while (true)
            {
                // Made anew each frame, so a key counts only in the frame after it was pressed.
                StringBuilder typed = new StringBuilder();
                List<KeyCode> down = new List<KeyCode>();
                bool mute = false;
                // Reads every waiting key without blocking; four special keys become KeyCodes, m
                // becomes the sound button, and any other key's character joins the typed text.
                while (Console.KeyAvailable)
                {
                    ConsoleKeyInfo key = Console.ReadKey(true);
                    if (key.Key == ConsoleKey.Enter) down.Add(KeyCode.Return);
                    else if (key.Key == ConsoleKey.Backspace) down.Add(KeyCode.Backspace);
                    else if (key.Key == ConsoleKey.Escape) down.Add(KeyCode.Escape);
                    else if (key.Key == ConsoleKey.Delete) down.Add(KeyCode.Delete);
                    // The sound button has no key in the game; m clicks it here.
                    else if (key.KeyChar == 'm') mute = true;
                    else typed.Append(key.KeyChar);
                }
                // Real seconds since the last frame, about 33 ms plus the frame's work; the first
                // frame counts from when Load returned.
                float delta = (float)watch.Elapsed.TotalSeconds;
                watch.Restart();
                Frame(game, delta, typed.ToString(), down.ToArray());
                // The sound button is reached through a public method, so it is clicked after
                // Update rather than passed in as input.
                if (mute) game.ToggleMute();
                string screen = Draw(game);
                if (screen != shown) { Console.Clear(); Console.Write(screen); shown = screen; }
                Thread.Sleep(33);
            }
        }

        /// <summary>
        /// Builds the game the way a loaded scene would: each SerializeField field of a Component
        /// type gets a new instance named after the field, then the keys, sparks and captions are
        /// filled in, and Awake is invoked last.
        /// </summary>
        public static CalculatorGame Load()
        {
            CalculatorGame game = new CalculatorGame();
            // Fields that are not components, such as lists, arrays and colours, are skipped; the
            // keys list and sparks array must already exist from the game's initializers, or the
            // Add and Length below throw.
            foreach (FieldInfo field in typeof(CalculatorGame).GetFields(Members))
                if (field.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    // Activator needs a public parameterless constructor on the field's exact
                    // type.
                    Component part = (Component)Activator.CreateInstance(field.FieldType);
                    part.name = field.Name;
                    field.SetValue(game, part);
                }
            List<RectTransform> keys = Part<List<RectTransform>>(game, "keys");
            foreach (string key in KeyNames) keys.Add(new RectTransform { name = "Key " + key });
            Image[] sparks = Part<Image[]>(game, "sparks");
            // The array's length comes from the game's own field; every slot gets a spark image.
            for (int i = 0; i < sparks.Length; i++) sparks[i] = new Image { name = "Spark" };
            Part<Text>(game, "overlayTitle").text = "Juicy Calculator";
            Part<Text>(game, "startLabel").text = "Start";
            typeof(CalculatorGame).GetMethod("Awake", Members).Invoke(game, null);
            return game;
        }

        /// <summary>
        /// Sets the Time and Input statics and invokes Update once; the statics keep these values
        /// until the next call. Frame(game, 1/30f, "12", KeyCode.Return) is one frame in which 1
        /// and 2 were typed and Enter went down.
        /// </summary>
        public static void Frame(CalculatorGame game, float delta, string typed, params KeyCode[] keys)
        {
            Time.unscaledDeltaTime = delta;
            Input.inputString = typed;
            Input.keysDown = keys;
            typeof(CalculatorGame).GetMethod("Update", Members).Invoke(game, null);
        }

        /// <summary>
        /// A wrong name makes GetField return null and throws on GetValue; a wrong T throws
        /// InvalidCastException.
        /// </summary>
        public static T Part<T>(CalculatorGame game, string name) { return (T)typeof(CalculatorGame).GetField(name, Members).GetValue(game); }

        public static string Shown(CalculatorGame game, string name) { return Part<Text>(game, name).text; }

        /// <summary>
        /// The Component class here gives each component its own GameObject, which starts active
        /// until the game calls SetActive(false).
        /// </summary>
        public static bool Active(CalculatorGame game, string name) { return Part<RectTransform>(game, name).gameObject.activeSelf; }

        private static string Paint(string text, Color color)
        {
            // Wraps the text in a 24-bit ANSI foreground colour and a reset; each channel in 0–1
            // is scaled to 0–255, so 0.5 gives 128.
            return string.Format("\u001b[38;2;{0};{1};{2}m{3}\u001b[0m", Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255), text);
        }

        private static string Bar(string name, float value, Color color)
        {
            // A value of 0–1 fills a 20-cell bar: 10/60 gives 3.33, rounded to 3 '#' and 17 '-'.
            int full = Mathf.RoundToInt(value * 20);
            // The name is left-aligned in seven characters, so both bars start in the same column.
            return string.Format("{0,-7}[{1}]\n", name, Paint(new string('#', full) + new string('-', 20 - full), color));
        }

        /// <summary>
        /// Everything drawn here feeds the comparison in Main, so a colour change alone also causes
        /// a redraw.
        /// </summary>
        private static string Draw(CalculatorGame game)
        {
            StringBuilder screen = new StringBuilder();
            screen.AppendFormat("[m] {0}    Ctrl+C quits\n\n", Shown(game, "muteLabel"));
            if (Active(game, "overlay"))
                screen.AppendFormat("{0}\n\n{1}\n\n[ {2} ]  Enter\n", Shown(game, "overlayTitle"), Shown(game, "overlayCopy"), Shown(game, "startLabel"));
            if (Active(game, "device"))
            {
                Text seconds = Part<Text>(game, "seconds"), feedback = Part<Text>(game, "feedback");
                screen.AppendFormat("SCORE {0}   {1}   LIVES {2}   {3}\n", Shown(game, "score"), Shown(game, "combo"), Shown(game, "life"), Paint(seconds.text, seconds.color));
                screen.Append(Bar("clock", Part<Slider>(game, "clock").value, Part<Image>(game, "clockFill").color));
                screen.Append(Bar("health", Part<Slider>(game, "health").value, Part<Image>(game, "healthFill").color));
                screen.AppendFormat("\n    {0}\n    {1}\n    {2}\n", Shown(game, "equation"), Shown(game, "entry"), Paint(feedback.text, feedback.color));
            }
            AudioSource speaker = Part<AudioSource>(game, "speaker");
            // Play only sets isPlaying, which stays set until Stop, so the clip's name can stay on
            // screen after the tone itself would be over.
            if (speaker.isPlaying) screen.AppendFormat("\nspeaker: {0}\n", speaker.clip.name);
            return screen.ToString();
        }
    }
}
