// Stand-in for MelonLoader: the mod base class, the assembly attributes, a logger writing to the
// console (and to MelonLogger.Lines) and preferences kept in a "[Category] Key = value" file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonGameAttribute : Attribute
    {
        /// <summary>
        /// The developer and game names are dropped in this stub; MelonLoader's attribute keeps
        /// them to match the mod to its game.
        /// </summary>
        public MelonGameAttribute(string developer, string name) { }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; }

        protected MelonMod()
        {
            LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? GetType().Name);
        }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        public static readonly List<string> Lines = new();

        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            private void Write(string level, string text)
            {
                string line = $"[{_name}]{level} {text}";
                Lines.Add(line);
                Console.WriteLine(line);
            }
            public void Msg(string text) => Write("", text);
            public void Warning(string text) => Write(" [Warning]", text);
            public void Error(string text) => Write(" [Error]", text);
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
        internal abstract string Text { get; set; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public T DefaultValue { get; internal set; }

        internal override string Text
        {
            get => Convert.ToString(Value, CultureInfo.InvariantCulture).ToLowerInvariant();
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public sealed class MelonPreferences_Category
    {
        internal readonly List<MelonPreferences_Entry> Entries = new();
        public string Identifier { get; internal set; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string id, T defaultValue, string displayName = null, string description = null)
        {
            if (Entries.FirstOrDefault(e => e.Identifier == id) is MelonPreferences_Entry<T> had) return had;
            var entry = new MelonPreferences_Entry<T> { Identifier = id, DefaultValue = defaultValue, Value = defaultValue, DisplayName = displayName, Description = description };
            if (MelonPreferences.Stored.TryGetValue(Identifier + "." + id, out string text))
                try { entry.Text = text; } catch (FormatException) { }
            Entries.Add(entry);
            return entry;
        }
    }

    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();
        internal static readonly Dictionary<string, string> Stored = new();
        private static string _path;

        // Host: where the preferences are kept; the values already there are read.
        public static void Load(string path)
        {
            _path = path;
            Stored.Clear();
            if (!File.Exists(path)) return;
            string cat = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string l = line.Trim();
                int eq = l.IndexOf('=');
                if (l.StartsWith("[")) cat = l.Trim('[', ']');
                else if (eq > 0) Stored[cat + "." + l[..eq].Trim()] = l[(eq + 1)..].Trim();
            }
        }

        public static MelonPreferences_Category CreateCategory(string id, string displayName = null)
        {
            var c = GetCategory(id);
            if (c == null) Categories.Add(c = new MelonPreferences_Category { Identifier = id });
            return c;
        }

        public static MelonPreferences_Category GetCategory(string id) => Categories.FirstOrDefault(c => c.Identifier == id);

        /// <summary>
        /// In this stub Save writes nothing until Load has set a path, unlike MelonLoader, which
        /// keeps its preferences file in its own UserData folder.
        /// </summary>
        public static void Save()
        {
            if (_path == null) return;
            using var w = new StreamWriter(_path);
            foreach (var c in Categories)
            {
                w.WriteLine($"[{c.Identifier}]");
                foreach (var e in c.Entries) w.WriteLine($"{e.Identifier} = {e.Text}");
                w.WriteLine();
            }
        }
    }
}
