// Stand-in for the Android resource system: the values an app reads (strings, string arrays,
// colours, dimensions, menus) come from its XML under Resources/values and Resources/menu, copied
// beside the program; an id is turned into its name through the app's Resource class (as aapt made it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.StandIn
{
    public static partial class AppResources
    {
        static readonly object gate = new object();
        static Dictionary<(string kind, string name), object> values;
        static readonly Dictionary<string, string> menuFiles = new Dictionary<string, string>();
        static readonly List<string> roots = new List<string>();

        /// <summary>Adds a folder holding values/*.xml and menu/*.xml (read at first use).</summary>
        public static void AddRoot(string resourcesDir)
        {
            lock (gate) { roots.Add(resourcesDir); values = null; }
        }

        static IEnumerable<string> Roots()
        {
            var r = new List<string>(roots);
            var beside = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(beside)) r.Add(beside);
            // libraries copy theirs to Resources/<Assembly>/
            if (Directory.Exists(beside)) r.AddRange(Directory.GetDirectories(beside).Where(d => Directory.Exists(Path.Combine(d, "values")) || Directory.Exists(Path.Combine(d, "menu"))));
            return r;
        }

        static Dictionary<(string, string), object> Values()
        {
            lock (gate)
            {
                if (values != null) return values;
                values = new Dictionary<(string, string), object>();
                foreach (var root in Roots())
                {
                    var dir = Path.Combine(root, "values");
                    if (Directory.Exists(dir))
                        foreach (var file in Directory.GetFiles(dir, "*.xml")) Load(XDocument.Load(file).Root);
                    var menus = Path.Combine(root, "menu");
                    if (Directory.Exists(menus))
                        foreach (var file in Directory.GetFiles(menus, "*.xml")) menuFiles[Path.GetFileNameWithoutExtension(file)] = file;
                }
                return values;
            }
        }

        static void Load(XElement resources)
        {
            foreach (var e in resources.Elements())
            {
                var name = (string)e.Attribute("name");
                if (name == null) continue;
                switch (e.Name.LocalName)
                {
                    case "string": values[("string", name)] = Unescape(e.Value); break;
                    case "string-array":
                    case "array": values[("array", name)] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray(); break;
                    case "integer-array": values[("array", name)] = e.Elements("item").Select(i => i.Value.Trim()).ToArray(); break;
                    case "color": values[("color", name)] = e.Value.Trim(); break;
                    case "dimen": values[("dimen", name)] = e.Value.Trim(); break;
                    case "integer": values[("integer", name)] = e.Value.Trim(); break;
                    case "bool": values[("bool", name)] = e.Value.Trim(); break;
                }
            }
        }

        /// <summary>
        /// Only \', \" and \n are unescaped, and the text is otherwise kept as written, whereas
        /// Android's resource compiler also handles other escapes, strips enclosing quotes and
        /// collapses whitespace.
        /// </summary>
        static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

        /// <summary>The name of resource id within kind ("String", "Array", "Color", "Menu", ...) of any loaded Resource class.</summary>
        public static string NameOf(string kind, int id)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.Name != kind || t.DeclaringType?.Name != "Resource") continue;
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                        if (f.FieldType == typeof(int) && (int)f.GetValue(null) == id) return f.Name;
                }
            }
            return null;
        }

        static object Get(string kind, string resKind, int id)
        {
            var name = NameOf(resKind, id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (Values().TryGetValue((kind, name), out var v)) return v;
            throw new Android.Content.Res.Resources.NotFoundException($"{kind} resource {name} (#0x{id:x}) is not in Resources/values");
        }

        public static string String(int id) => (string)Get("string", "String", id);
        public static string[] StringArray(int id) => (string[])Get("array", "Array", id);
        public static int Color(int id) => Android.Graphics.Color.ParseColor(Resolve((string)Get("color", "Color", id), "color")).ToArgb();
        public static float Dimension(int id)
        {
            var s = Resolve((string)Get("dimen", "Dimension", id), "dimen");
            // Only the leading number is kept and the unit is dropped, so 16dp or 16sp gives 16.0,
            // where Android's getDimension scales the value by the display metrics.
            var num = new string(s.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return float.Parse(num, CultureInfo.InvariantCulture);
        }
        public static int Integer(int id) => int.Parse(Resolve((string)Get("integer", "Integer", id), "integer"), CultureInfo.InvariantCulture);
        public static bool Boolean(int id) => bool.Parse((string)Get("bool", "Boolean", id));

        static string Resolve(string v, string kind)
        {
            while (v.StartsWith("@" + kind + "/") && Values().TryGetValue((kind, v.Substring(kind.Length + 2)), out var o)) v = (string)o;
            return v;
        }

        /// <summary>The items (id, title) of a menu resource, from Resources/menu/NAME.xml.</summary>
        public static IEnumerable<(int id, string title)> MenuItems(int menuRes)
        {
            var name = NameOf("Menu", menuRes);
            Values();
            if (name == null || !menuFiles.TryGetValue(name, out var file)) yield break;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // Items of a nested submenu come back in the same flat list, and attributes other than
            // id and title are ignored, where Android's MenuInflater builds a SubMenu for them.
            foreach (var item in XDocument.Load(file).Descendants("item"))
            {
                var idRef = ((string)item.Attribute(android + "id") ?? "").Split('/').Last();
                var titleRef = (string)item.Attribute(android + "title") ?? "";
                var title = titleRef.StartsWith("@string/") && Values().TryGetValue(("string", titleRef.Substring(8)), out var t) ? (string)t : titleRef;
                yield return (IdOf(idRef), title);
            }
        }

        static int IdOf(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.Name != "Id" || t.DeclaringType?.Name != "Resource") continue;
                    var f = t.GetField(name, BindingFlags.Public | BindingFlags.Static);
                    if (f != null && f.FieldType == typeof(int)) return (int)f.GetValue(null);
                }
            }
            return 0;
        }
    }
}
