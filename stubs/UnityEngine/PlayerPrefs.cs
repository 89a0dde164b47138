// A stand-in for the Unity engine's PlayerPrefs: whole numbers kept in a file beside the running program.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly string path = Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, int> values;

        private static Dictionary<string, int> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, int>();
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    int tab = line.LastIndexOf('\t');
                    values[line.Substring(0, tab)] = int.Parse(line.Substring(tab + 1));
                }
            return values;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values().TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Values stay in memory until Save; Unity also writes them when the application quits,
        /// which this class never does.
        /// </summary>
        public static void SetInt(string key, int value) { Values()[key] = value; }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> pair in Values())
                lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(path, lines);
        }
    }
}
