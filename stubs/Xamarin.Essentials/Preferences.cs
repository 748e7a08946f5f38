// Stand-in for Xamarin.Essentials.Preferences on a machine without a phone: the values are kept
// as "key=value" lines in one file, so they last across restarts of the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object locker = new object();

        /// <summary>
        /// The file that holds the preferences; the stand-in phone points it into its data folder.
        /// </summary>
        public static string StorePath { get; set; } =
            Path.Combine(Path.GetTempPath(), "cmsmobile-preferences.txt");

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(Read(key), out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        static string Read(string key)
        {
            lock (locker)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        static void Write(string key, string value)
        {
            lock (locker)
            {
                var values = Load();
                if (value == null) values.Remove(key); else values[key] = value;
                var lines = new List<string>();
                foreach (var pair in values)
                    lines.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value));
                File.WriteAllLines(StorePath, lines);
            }
        }

        /// <summary>
        /// Values live in one text file that is read again on every Get and rewritten whole on
        /// every Set, unlike the real Preferences, which uses the platform's own key-value store.
        /// </summary>
        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(StorePath)) return values;
            foreach (var line in File.ReadAllLines(StorePath))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    values[line.Substring(0, split)] = Uri.UnescapeDataString(line.Substring(split + 1));
            }
            return values;
        }
    }
}
