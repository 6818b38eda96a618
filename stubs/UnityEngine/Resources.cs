// Stand-in for the Unity engine: Resources.Load from the Resources folder beside the program, and
// panel layouts (JSON trees of objects, components and serialized fields) in place of prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load reads JSON files beside the program, and JsonLayout builds a prefab's object
    /// tree from them. Fields are wired only after every object exists, and only then does Awake
    /// run.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// A TextAsset from Resources/path.json, a GameObject (a prefab to Instantiate) from a
        /// layout Resources/path.json; null when there is no file.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            // Only a .json file is looked for here, while Unity also loads .txt and .bytes files
            // as text assets.
            if (!File.Exists(file + ".json"))
            {
                return null;
            }
            string text = File.ReadAllText(file + ".json");
            if (typeof(T) == typeof(TextAsset))
            {
                return (T)(Object)new TextAsset { name = Path.GetFileName(path), text = text };
            }
            if (typeof(T) == typeof(GameObject))
            {
                GameObject prefab = new GameObject(Path.GetFileName(path));
                GameObject.roots.Remove(prefab);
                prefab.layout = new JsonLayout(JsonMapper.ToObject(text));
                return (T)(Object)prefab;
            }
            // Any other type, such as Texture2D or AudioClip, gives null here, while Unity would
            // load the asset.
            return null;
        }
    }

    /// <summary>
    /// A layout node: {"name" (but the root's: the file's), "active", "components": {"TypeName": {field: value}}, "children": [...]}.
    /// A field of an object type takes a path inside the layout; others are mapped by LitJson.
    /// </summary>
    internal class JsonLayout
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly JsonData root;

        internal JsonLayout(JsonData root)
        {
            this.root = root;
        }

        internal static GameObject Instantiate(GameObject prefab)
        {
            EngineLoop.DeferAwake();
            List<KeyValuePair<Component, JsonData>> fields = new List<KeyValuePair<Component, JsonData>>();
            GameObject go = Build(prefab.layout.root, prefab.name, null, fields);
            foreach (KeyValuePair<Component, JsonData> pair in fields)
            {
                SetFields(pair.Key, pair.Value, go.transform);
            }
            EngineLoop.RunDeferredAwake();
            return go;
        }

        static GameObject Build(JsonData node, string name, Transform parent, List<KeyValuePair<Component, JsonData>> fields)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            if (node.ContainsKey("active"))
            {
                go.SetActive((bool)node["active"]);
            }
            if (node.ContainsKey("components"))
            {
                foreach (string typeName in node["components"].Keys)
                {
                    Component component = go.AddComponent(FindType(typeName));
                    fields.Add(new KeyValuePair<Component, JsonData>(component, node["components"][typeName]));
                }
            }
            if (node.ContainsKey("children"))
            {
                foreach (JsonData child in node["children"])
                {
                    Build(child, (string)child["name"], go.transform, fields);
                }
            }
            return go;
        }

        static void SetFields(Component component, JsonData values, Transform root)
        {
            foreach (string fieldName in values.Keys)
            {
                FieldInfo field = component.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                JsonData value = values[fieldName];
                object fieldValue;
                if (typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    GameObject target = root.Find((string)value).gameObject;
                    fieldValue = field.FieldType == typeof(GameObject) ? target : target.GetComponent(field.FieldType);
                }
                else
                {
                    fieldValue = ((Array)JsonMapper.ToObject("[" + value.ToJson() + "]", field.FieldType.MakeArrayType())).GetValue(0);
                }
                field.SetValue(component, fieldValue);
            }
        }

        static Type FindType(string typeName)
        {
            Type type;
            if (!types.TryGetValue(typeName, out type))
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] candidates;
                    try
                    {
                        candidates = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException)
                    {
                        continue;
                    }
                    type = Array.Find(candidates, candidate => candidate.Name == typeName && typeof(Component).IsAssignableFrom(candidate)) ?? type;
                }
                types[typeName] = type;
            }
            return type;
        }
    }
}
