// Stand-in for the Verse and RimWorld members the mod calls and for the host's startup, def loading
// and settings window; not the game. The window has no renderer: each widget prints a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace RimWorld
{
    public class ResearchTabDef : Verse.Def { }
}

namespace Verse
{
    public class Def
    {
        public string defName, label;
    }

    public class ResearchProjectDef : Def
    {
        public float baseCost;
        public RimWorld.ResearchTabDef tab;
        public List<ResearchProjectDef> prerequisites;
        List<Def> unlockedDefs;

        /// <summary>
        /// Only ThingDefs are gathered here. RimWorld's list also takes in recipes, terrain and
        /// other defs that name this project.
        /// </summary>
        public List<Def> UnlockedDefs => unlockedDefs ?? (unlockedDefs = DefDatabase<ThingDef>.AllDefs
            .Where(t => t.researchPrerequisites?.Contains(this) == true).ToList<Def>());
    }

    public class ThingDef : Def
    {
        public List<ResearchProjectDef> researchPrerequisites;
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => GameHost.defs.OfType<T>();
        public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);
    }

    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class ModContentPack
    {
        public string RootDir;
        public ModContentPack(string rootDir) => RootDir = rootDir;
    }

    public class ModSettings
    {
        public virtual void ExposeData() { }
    }

    public abstract class Mod
    {
        public static string ConfigFolder = "Config";
        ModSettings modSettings;

        /// <summary>
        /// The content pack is ignored here, while RimWorld's Mod keeps it for its Content
        /// property.
        /// </summary>
        protected Mod(ModContentPack content) { }

        string SettingsFile => Path.Combine(ConfigFolder, GetType().Name + ".xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsFile))
                    Scribe(XElement.Load(SettingsFile), false);
            }
            return (T)modSettings;
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect) { }

        public void WriteSettings()
        {
            Directory.CreateDirectory(ConfigFolder);
            Scribe(new XElement("SettingsBlock"), true).Save(SettingsFile);
        }

        XElement Scribe(XElement node, bool saving)
        {
            Scribe_Values.node = node;
            Scribe_Values.saving = saving;
            modSettings.ExposeData();
            return node;
        }
    }

    public static class Scribe_Values
    {
        internal static XElement node;
        internal static bool saving;

        /// <summary>
        /// This stub always writes the value when saving, whereas RimWorld skips a value equal to
        /// defaultValue unless forceSave is set.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (saving)
                node.Add(new XElement(label, value));
            else
                value = node.Element(label) is XElement e ? (T)GameHost.Parse(typeof(T), e.Value) : defaultValue;
        }
    }

    public enum GameFont { Small, Medium }

    public static class Text
    {
        public static TextAnchor Anchor;
        public static GameFont Font;
    }

    public static class Widgets
    {
        // The frame's input: a label to click, or a number to drag the slider to.
        public static string input;

        public static bool ButtonText(Rect rect, string label)
        {
            Console.WriteLine($"[{label}]");
            return input == label;
        }

        public static float HorizontalSlider(Rect rect, float value, float min, float max)
        {
            if (float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out var to))
                value = Math.Max(min, Math.Min(max, to));
            Console.WriteLine($"<slider {value}>");
            return value;
        }
    }

    public class Listing_Standard
    {
        Rect rect;
        float curY;

        public void Begin(Rect rect) => this.rect = rect;

        public void End() { }

        public Rect GetRect(float height)
        {
            curY += height;
            return new Rect(rect.x, rect.y + curY - height, rect.width, height);
        }

        public void Gap(float gapHeight) => curY += gapHeight;

        /// <summary>
        /// Label and CheckboxLabeled only print here and take no height, unlike RimWorld's
        /// Listing_Standard, where each reserves a row.
        /// </summary>
        public void Label(string label) => Console.WriteLine(label);

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            checkOn ^= Widgets.input == label;
            Console.WriteLine((checkOn ? "[x] " : "[ ] ") + label);
        }

        public bool ButtonText(string label) => Widgets.ButtonText(GetRect(30f), label);
    }

    public static class GameHost
    {
        internal static readonly List<Def> defs = new List<Def>();

        // In the game's order: mods are made, defs load, then [StaticConstructorOnStartup] runs.
        public static List<Mod> Start(ModContentPack content, Assembly modAssembly)
        {
            var mods = modAssembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)))
                .Select(t => (Mod)Activator.CreateInstance(t, content)).ToList();
            var folder = Path.Combine(content.RootDir, "Defs");
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories) : new string[0];
            LoadDefs(files.Select(XDocument.Load).Prepend(XDocument.Load(typeof(Def).Assembly.GetManifestResourceStream("Core.xml"))));
            foreach (var type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return mods;
        }

        // References by defName join after all files are read.
        static void LoadDefs(IEnumerable<XDocument> documents)
        {
            defs.Clear();
            var links = new List<Action>();
            foreach (var element in documents.SelectMany(d => d.Root.Elements()))
            {
                var def = (Def)Activator.CreateInstance(typeof(Def).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName));
                foreach (var child in element.Elements())
                {
                    var field = def.GetType().GetField(child.Name.LocalName);
                    var type = field.FieldType;
                    if (type.IsGenericType)
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        field.SetValue(def, list);
                        foreach (var item in child.Elements("li"))
                            Read(type.GetGenericArguments()[0], item.Value, v => list.Add(v));
                    }
                    else
                        Read(type, child.Value, v => field.SetValue(def, v));
                }
                defs.Add(def);
            }
            links.ForEach(link => link());

            void Read(Type type, string text, Action<object> set)
            {
                if (typeof(Def).IsAssignableFrom(type))
                    links.Add(() => set(defs.First(d => type.IsInstanceOfType(d) && d.defName == text)));
                else
                    set(Parse(type, text));
            }
        }

        internal static object Parse(Type type, string text) => Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        public static void DrawFrame(Mod mod, Rect rect, string input)
        {
            Widgets.input = input;
            mod.DoSettingsWindowContents(rect);
        }
    }
}
